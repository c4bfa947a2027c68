// Animator layers of the actor: AnimatorHashCache.GetAnimHash keys a state as (layer1 * 14 + layer2) * 13 + layer3.

/// <summary>Top layer of an actor animation key.</summary>
public enum EAnimLayer1
{
    Base = 0,
}

/// <summary>Weapon layer of an actor animation key (what the hands hold).</summary>
public enum EAnimLayer2
{
    Movement = 0,
    Fist = 1,
}

/// <summary>Action layer of an actor animation key.</summary>
public enum EAnimLayer3
{
    Idle = 0,
}
