/// <summary>
/// 消息框按钮类型，序号对应 MessageButtonGroup 的按钮文本 id
/// </summary>
public enum EMsgBtnType
{
    Confirm = 0,
    Cancel = 1,
    Yes = 2,
    No = 3,
}
