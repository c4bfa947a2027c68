/*
 * Displays a notice's text in a single UI Text, refreshed whenever the base class sets new info.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;

public class SimpleNotifyCell : NotifyCell
{
    private enum EWidget
    {
        NotifyText,
    }

    private Text notifyText;

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();

        if (notifyText != null)
        {
            notifyText = inventory.GetComponent<Text>((int)EWidget.NotifyText);
        }
        else
        {
            notifyText = GetComponent<Text>();
        }
        return base.Init();
    }

    /// <summary>
    /// Init must run before any info is set, because this method writes through notifyText.
    /// </summary>
    protected override void OnInfoUpdate()
    {
        notifyText.text = baseInfo.notifyStr;
    }
}
