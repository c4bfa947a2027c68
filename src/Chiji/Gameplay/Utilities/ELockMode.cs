namespace Chiji.Gameplay.Utilities
{
    /// <summary>Target lock mode (ESettingType.LockTargetMode); Intelligence is left out of the choices.</summary>
    public enum ELockMode
    {
        TouchAttack = 0,
        Intelligence = 1,
    }
}
