namespace Chiji.Game.Entity
{
    /// <summary>Bit index of a motion flag in IEntityActivity.motionState.</summary>
    public enum EEntityMotionState
    {
        e_EntityMotionSt_Stand = 0,
        e_EntityMotionSt_Crouch,
        e_EntityMotionSt_Grovel,
        e_EntityMotionSt_Walk,
        e_EntityMotionSt_Run,
        e_EntityMotionSt_Sprint,
        e_EntityMotionSt_Aim,
        e_EntityMotionSt_AimScope,
        e_EntityMotionSt_PhyScope,
    }

    /// <summary>Moving pace asked by the input.</summary>
    public enum EEntityMoveState
    {
        e_EntityMoveSt_Walk = 0,
        e_EntityMoveSt_Run,
        e_EntityMoveSt_Sprint,
    }

    /// <summary>Sight state: none, aiming over the weapon, or looking through the scope.</summary>
    public enum EEntityScopeState
    {
        e_EntityScopeSt_None = 0,
        e_EntityScopeSt_Aim,
        e_EntityScopeSt_Phy,
    }
}
