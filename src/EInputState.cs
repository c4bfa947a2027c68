/// <summary>Touch state of a joystick or button (JoystickContext.state).</summary>
public enum EInputState
{
    Up,
    Down,
}
