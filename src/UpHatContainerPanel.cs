/*
 * Shows four hat values, coin reward, coin limit, exp reward and exp limit, each prefixed with
 * "+". UpHatPanel uses one instance for the current-level totals and another for the differences
 * to the next level. UpHatInfo carries those four numbers.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpHatContainerPanel : UIBase<UpHatContainerPanel>
{
    private enum EWidget
    {
        silverGet,
        silverGetLimit,
        expGet,
        expGetLimit,
    }



    Text silverGet;
    Text silverGetLimit;
    Text expGet;
    Text expGetLimit;
    protected override void SetUIObject()
    {
        silverGet = inventory.GetComponent<Text>((int)EWidget.silverGet);
        silverGetLimit = inventory.GetComponent<Text>((int)EWidget.silverGetLimit);
        expGet = inventory.GetComponent<Text>((int)EWidget.expGet);
        expGetLimit = inventory.GetComponent<Text>((int)EWidget.expGetLimit);
        base.SetUIObject();
    }


    public void RefressPanel(UpHatInfo info)
    {
        // A null info fills all four fields with dashes; UpHatPanel passes null at the top hat
        // level.
        if (info == null)
        {
            silverGet.text = "-----";
            silverGetLimit.text = "-----";
            expGet.text = "-----";
            expGetLimit.text = "-----";
            return;
        }
        // The number is appended to "+" as is, so 15 shows as "+15" and 0 as "+0".
        silverGet.text = "+" + info.coinReward;
        silverGetLimit.text = "+" + info.coinLimitPlus;
        expGet.text = "+" + info.expReward;
        expGetLimit.text = "+" + info.expLimitPlus;
    }
}


/// <summary>
/// Fields default to 0, so an instance built by GetEquirementHatInfo keeps both exp values at 0.
/// </summary>
public class UpHatInfo
{
    public int coinReward;
    public int coinLimitPlus;

    public int expReward;
    public int expLimitPlus;
}
