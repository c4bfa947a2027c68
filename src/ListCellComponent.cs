/*
 * Displays one timed chest in a list: its icon, a live countdown and a button caption that
 * switches once the timer ends. Once a second, Update refreshes the countdown and recomputes the
 * chest's unlock price from the remaining seconds using the game config's TimePrice table. It
 * writes the cost, currency and silver flag back into the shared ListChest.
 */
using Chiji.Game.Data;
using Chiji.Gameplay.UI;
using Chiji.Network;
using Chiji.UI;
using io.dranonix.chiji.fbs;
using Io.Dranonix.ChijiProtocol.Pb;
using SA.Common.Pattern;
using UnityEngine;

public class ListCellComponent : UIBase<ListCellComponent>
{
    private LocalizationText timeText;
    private UIImage imgItem;
    private LocalizationText BtnText;

    public ListChest chest;
    float timeChange;

    protected override void SetUIObject()
    {
        timeText = inventory.GetComponent<LocalizationText>((int)EWidget.TimeText, false);
        timeText.Initialize(m_window);
        imgItem=  inventory.GetComponent<UIImage>((int)EWidget.ItemImg, false);
        BtnText = inventory.GetComponent<LocalizationText>((int)EWidget.BtnText, false);
        BtnText.Initialize(m_window);
        base.SetUIObject();
    }
    
    public void RefressChest(ListChest param)
    {
        chest = param;
        RefressTime();
        imgItem.sprite = chest.ItemSprite;
    }
    private void RefressTime()
    {
        if (!chest.localTime.IsTimeEnd())
        {
            timeText.Text = chest.localTime.GetRemainTimeFormat();
            BtnText.Id = 18121;
        }
        else
        {
            timeText.Id = 16107;
            BtnText.Id = 80046;
        }

    }

    private void Update()
    {
        timeChange += Time.deltaTime;
        if (timeChange < 1.0f)
            return;

        timeChange = 0;
        if (chest != null)
        {
            RefressTime();
            // Dividing ticks by TicksPerSecond truncates to whole seconds, so 90.7 s gives 90.
            CalculateMoney((int)(chest.localTime.GetRemainTime().Ticks / System.TimeSpan.TicksPerSecond));
        }
    }

    private void CalculateMoney(int remain)
    {
        var config = StaticDataManager.instance.GetGameConfig();
        for (int i = 0; i < config.TimePriceLength; i++)
        {
            var element = config.TimePrice(i);
            if (element != null)
            {
                TimePrice price = element.Value;
                // A MaxTime of -1 means no upper bound. Bounds are exclusive: remain must be above
                // MinTime and below max, and the first matching entry wins.
                int max = price.MaxTime == -1 ? int.MaxValue : price.MaxTime;
                if (remain < max)
                {
                    if (remain > price.MinTime)
                    {
                        // Integer division rounds down: remain 125, Scale 60 and Count 10 give
                        // (125 / 60) * 10 = 20. If no entry matches, the previous price stays.
                        chest.UnLockCost = (remain / price.Scale) * price.Cash.Value.Count;
                        chest.CostType = price.Cash.Value.CashType;
                        chest.isSiliverCoin = chest.CostType == StaticDataManager.instance.GetGameConfig().Cash2RId;
                        return;
                    }
                }
            }
        }
    }

    enum EWidget
    {
        TimeText=0,
        ItemImg=1,
        OpenBtn=2,
        BtnText=3,
    }
}
