/*
 * Shows a player's career statistics for one fight mode at a time. Init sets up a toggle group of
 * mode tabs and a nested AnalysisWidget, then selects the first tab. Each tab click reads the
 * matching stat record from the player proxy model and passes it to the widget, which formats
 * counts and ratios into its text fields. Activating the panel also broadcasts the career-panel
 * event.
 */
using UnityEngine;
using UnityEngine.UI;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Gameplay.UI;
using System;
using Chiji.Gameplay.Utilities;

public class AnalysisPanel : UIComponent
{
    /// <summary>
    /// Indices into the GameObjectInventory, cast to int to fetch each child, so their order must
    /// match the inventory's slot order.
    /// </summary>
    private enum EWidget
    {
        TypeGroup,
        Content
    }

    SimpleToggleGroup fightModeGroup;
    AnalysisWidget analisisWidget;

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        fightModeGroup = inventory.AddComponent<SimpleToggleGroup>((int)EWidget.TypeGroup);
        fightModeGroup.Initialize(m_window);
        fightModeGroup.OnClickCellCallBack = OnTypeCellClick;
        analisisWidget = inventory.AddComponent<AnalysisWidget>((int)EWidget.Content);
        analisisWidget.Initialize(m_window);
        // Runs the click handler once so that data is shown and a tab is highlighted before the
        // player clicks anything.
        OnTypeCellClick(0);
        return base.Init();
    }

    void OnTypeCellClick(int index)
    {
        var playerPM = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        PlayerTotalStatDTO targetData = null;
        // The record is chosen from the group's own Index, while the highlight below uses the
        // index argument. The Count value maps to oldStat. If no case matches or the record is
        // null, the widget keeps its previous text.
        switch ((EFightMode)fightModeGroup.Index)
        {
            case EFightMode.Solo:
                targetData = playerPM.soloStat;
                break;
            case EFightMode.Team2:
                targetData = playerPM.team2Stat;
                break;
            case EFightMode.Team4:
                targetData = playerPM.team4Stat;
                break;
            case EFightMode.Count:
                targetData = playerPM.oldStat;
                break;
            default:
                break;
        }
        if(targetData != null)
            analisisWidget.Set(targetData);
        fightModeGroup.SetHighlight(index);
    }

    public override void SetActive(bool isActive)
    {
        if (isActive)
        {
            EventManager.instance.BroadCast(EventID.EVT_OPEN_CAREER_PANEL);
        }
        base.SetActive(isActive);
    }

    private class AnalysisWidget : UIComponent
    {
        /// <summary>
        /// Slot indices for the seven text fields, in the order the inventory stores them.
        /// </summary>
        private enum EWidget
        {
            FightCountText,
            KillCountText,
            WinCountText,
            InTenCountText,
            KDText,
            WinRateText,
            InTenRateText,
        }

        private Text fightCountText;
        private Text killCountText;
        private Text winCountText;
        private Text inTenCountText;
        private Text kdText;
        private Text winRateText;
        private Text inTenRateText;

        protected override bool Init()
        {
            GameObjectInventory inventory = GetComponent<GameObjectInventory>();
            fightCountText = inventory.GetComponent<Text>((int)EWidget.FightCountText);
            killCountText = inventory.GetComponent<Text>((int)EWidget.KillCountText);
            winCountText = inventory.GetComponent<Text>((int)EWidget.WinCountText);
            inTenCountText = inventory.GetComponent<Text>((int)EWidget.InTenCountText);
            kdText = inventory.GetComponent<Text>((int)EWidget.KDText);
            winRateText = inventory.GetComponent<Text>((int)EWidget.WinRateText);
            inTenRateText = inventory.GetComponent<Text>((int)EWidget.InTenRateText);
            return base.Init();
        }

        public void Set(PlayerTotalStatDTO statDTO)
        {
            fightCountText.text = NumericStringManager.instance.GetNumber((int)statDTO.FightCount);
            killCountText.text = NumericStringManager.instance.GetNumber((int)statDTO.KillCount);
            winCountText.text = NumericStringManager.instance.GetNumber((int)statDTO.WinCount);
            inTenCountText.text = NumericStringManager.instance.GetNumber((int)statDTO.Top10Count);
            // Each ratio divides by at least 1, so zero deaths or zero fights never divide by
            // zero. For example, 7 kills with 0 deaths gives 7/1, shown in fixed-point form such
            // as 7.00. 3 wins in 20 fights passes 0.15 to GetPercentage, and 0 fights passes 0.
            kdText.text = string.Format("{0:F}", (float)statDTO.KillCount / Mathf.Max(1, statDTO.DeadCount));
            winRateText.text = NumericStringManager.instance.GetPercentage((float)statDTO.WinCount / Mathf.Max(1, statDTO.FightCount));
            inTenRateText.text = NumericStringManager.instance.GetPercentage((float)statDTO.Top10Count / Mathf.Max(1, statDTO.FightCount));
        }
    }
}
