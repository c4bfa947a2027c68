namespace Chiji.Gameplay.UI
{
    /// <summary>Where a Joystick is in telling a click / double click (JoystickContext.clickProcess).</summary>
    public enum EClickProcess
    {
        None,
        FirstClickDown,
        FirstClickUp,
        SecondClickDown,
        SecondClickUp,
    }
}
