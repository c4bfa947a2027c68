namespace Chiji.Gameplay.UI
{
    /// <summary>
    /// 界面事件类型：UIEventListener 按类型绑定回调或 EventID
    /// </summary>
    public enum UIEventType
    {
        PointerClick,
        PointerDown,
        PointerUp,
        Drag,
    }
}
