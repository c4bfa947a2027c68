/*
 * Shows a locked chest's level description and its unlock cost as plain text. RefressChest stores
 * the chest and copies both values in once, so later changes to the chest are not redrawn until it
 * is called again.
 */
using Chiji.Gameplay.UI;
using Chiji.Network;
using Io.Dranonix.ChijiProtocol.Pb;
using SA.Common.Pattern;
using UnityEngine;
using UnityEngine.UI;

public class LockListComponent : UIBase<LockListComponent>
{
    LocalizationText LevelDesc;
    Text numText;
    public ListChest chest;


    protected override void SetUIObject()
    {
        LevelDesc = inventory.GetComponent<LocalizationText>((int)EWidget.levelDesc, false);
        LevelDesc.Initialize(m_window);
        numText = inventory.GetComponent<Text>((int)EWidget.numText, false);
        base.SetUIObject();
    }

    public void RefressChest(ListChest param)
    {
        chest = param;
        LevelDesc.Text = chest.levelDescrip;
        numText.text = chest.UnLockCost.ToString();
    }

    enum EWidget
    {
        levelDesc =0,
        numText = 1
    }
}
