/// <summary>What the battle camera shows: the orbit distance and offsets of BattleCamera follow it.</summary>
public enum ECameraStateType
{
    Default = 0,
    ThirdPerson,
    Multi_ThirdPerson,
    Aim,
    Scope,
    FirstPersonSteer,
    Vehicle,
    DRIVE,
    Titan,
    Plane,
    Parachute,
    Dead,
    Watch,
}

/// <summary>How a camera ray is cast: Accurate starts at the target's depth (nothing behind the actor is hit), Rough at the camera.</summary>
public enum ECameraCalcType
{
    Rough = 0,
    Accurate,
}
