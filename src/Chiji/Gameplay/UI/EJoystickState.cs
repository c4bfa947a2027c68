namespace Chiji.Gameplay.UI
{
    /// <summary>Name of the joystick's release state as some callers read it (JoystickContext.state).</summary>
    public static class EJoystickState
    {
        public const EInputState Release = EInputState.Up;
    }

    /// <summary>Name of the joystick's idle (not held) state as the input handler reads it (JoystickContext.state).</summary>
    public static class EJoystickActiveState
    {
        public const EInputState Freeze = EInputState.Up;
    }

    /// <summary>Name of the joystick's end-of-touch state as the auto-run widget reads it (JoystickContext.state).</summary>
    public static class EIState
    {
        public const EInputState End = EInputState.Up;
    }
}
