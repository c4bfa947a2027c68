/*
 * Shows two integers as "cur/max" in the Text that the GameObjectInventory holds at slot
 * CountText, and each setter of Cur or Max rewrites that text.
 */
using Chiji.Gameplay.UI;
using UnityEngine.UI;

/// <summary>
/// 进度计数：显示 "当前/最大"
/// </summary>
public class CountWidget : UIComponent
{
    private enum EWidget
    {
        CountText,
    }

    private Text countText;
    private int cur;
    private int max;

    public int Cur
    {
        get { return cur; }
        set { cur = value; UpdateText(); }
    }

    public int Max
    {
        get { return max; }
        set { max = value; UpdateText(); }
    }

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        countText = inventory.GetComponent<Text>((int)EWidget.CountText);
        UpdateText();
        return base.Init();
    }

    private void UpdateText()
    {
        // Before Init finds the Text, the setters only store the values; the UpdateText call in
        // Init then shows them.
        if (countText != null)
        {
            countText.text = cur + "/" + max;
        }
    }
}
