/// <summary>Host player states that show or hide battle widgets (Battle_Widget_HideFlag, BattleHidableWidget).</summary>
public enum EHideFlagType
{
    HostActor_InPlane,
    HostActor_Parachuting,
    HostActor_Stand,
    HostActor_Crouch,
    HostActor_Grovel,
    HostActor_Swim,
    HostActor_Dying,
    HostActor_Dead,
    HostActor_Driving,
    HostActor_GetOn,
    HostActor_InTitan,
    Count,
}
