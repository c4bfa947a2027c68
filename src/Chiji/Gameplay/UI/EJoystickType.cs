namespace Chiji.Gameplay.UI
{
    /// <summary>
    /// Kind of a Joystick. The value indexes JoystickDefine.s_joystickEventGroups (Move, Camera, Shoot, Grenede,
    /// Eye, Alarm, Watch, TitanShoot) and is the id of the Joystick_Enable event (bit i of a tutorial step's mask).
    /// </summary>
    public enum EJoystickType
    {
        Move = 0,
        Camera = 1,
        Shoot = 2,
        Eye = 4,
        Alarm = 5,
        TitanShoot = 7,
    }
}
