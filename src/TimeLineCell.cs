/*
 * Init takes the Text from slot 0 (TimeText) of the object's GameObjectInventory, and SetTimeLine,
 * usable only after Init, writes the given string into it.
 */
using Chiji.Gameplay.UI;
using UnityEngine.UI;

/// <summary>
/// 聊天气泡列表中的时间行
/// </summary>
public class TimeLineCell : UIComponent
{
    private enum EWidget
    {
        TimeText,
    }

    private Text timeText;

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        timeText = inventory.GetComponent<Text>((int)EWidget.TimeText);
        return base.Init();
    }

    public void SetTimeLine(string time)
    {
        timeText.text = time;
    }
}
