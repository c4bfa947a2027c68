/*
 * Shows hat level bonuses and how much hat upgrade currency the player holds. HatLevelUpdate
 * builds totals for the current and next hat level through GetHatInfo, which adds the bestHat
 * bonus to the level-table values. nowContain receives the current totals, nextContain the
 * differences, and the grid is resized to fit the visible coin rows. Handlers keyed 20015 and
 * 20017 rerun HatLevelUpdate and ChangeShowNum; RefressHat calls both with a null event. At the
 * top level, dashes are shown and the next-level object is hidden.
 */
using Chiji.cache.proxy_model;
using Chiji.Game.Data;
using Chiji.Gameplay.UI;
using Chiji.Network;
using io.dranonix.chiji.fbs;
using UnityEngine;
using UnityEngine.UI;

public class UpHatPanel : UIBase<UpHatPanel>
{
    private enum EWidget
    {
        UpGrade,
        UpGradeLimit,
        NowGradeContain,
        UpGradeContain,
        GridCell1,
        GridCell2,
        NextLv,
        MaxText,
        HatNum
    }

    LocalizationText upGrade;
    UpHatContainerPanel nowContain;
    UpHatContainerPanel nextContain;

    RectTransform gridCont;

    /// <summary>
    /// The grid size captured at setup, before any refresh resizes it; every resize starts from
    /// this value.
    /// </summary>
    Vector2 defautHeight;
    RectTransform cell1;
    RectTransform cell2;

    GameObject nextLvObj;

    LocalizationText maxText;
    Text hatNumText;
    protected override void SetUIObject()
    {
        upGrade = inventory.GetComponent<LocalizationText>((int)EWidget.UpGrade);
        nowContain = inventory.AddComponent<UpHatContainerPanel>((int)EWidget.NowGradeContain);
        nowContain.Initialize(m_window);
        nextContain = inventory.AddComponent<UpHatContainerPanel>((int)EWidget.UpGradeContain);
        nextContain.Initialize(m_window);

        gridCont = inventory.GetComponent<RectTransform>((int)EWidget.UpGradeLimit);

        cell1 = inventory.GetComponent<RectTransform>((int)EWidget.GridCell1);
        cell2 = inventory.GetComponent<RectTransform>((int)EWidget.GridCell2);
        defautHeight = gridCont.sizeDelta;

        nextLvObj = inventory.Get((int)EWidget.NextLv);
        maxText = inventory.GetComponent<LocalizationText>((int)EWidget.MaxText);
        maxText.Initialize(m_window);
        hatNumText = inventory.GetComponent<Text>((int)EWidget.HatNum);
        // Must run after every widget above is assigned, because the refresh writes to all of
        // them.
        InitPanel();
        base.SetUIObject();
    }

    public void InitPanel()
    {
        RefressHat();
    }

    protected override void RegisterListener()
    {
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20015].BubbleEventHandler += HatLevelUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20017].BubbleEventHandler += ChangeShowNum;
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20015].BubbleEventHandler -= HatLevelUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20017].BubbleEventHandler -= ChangeShowNum;
        base.RemoveListener();
    }

    private void ChangeShowNum(Chiji.Network.ProxyModelUpdateEvent bubbleEvent)
    {
        PlayerPM playerPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
        GameConfig gameConfig = Singleton<StaticDataManager>.instance.GetGameConfig();
        // Shows the count of Cash3RId held, or 0 when the player has none.
        if (playerPM.chipMap.ContainsKey(gameConfig.Cash3RId))
        {
            hatNumText.text = playerPM.chipMap[gameConfig.Cash3RId].ToString();
        }
        else
        {
            hatNumText.text = "0";
        }
    }

    public void RefressHat()
    {
        HatLevelUpdate(null);
        ChangeShowNum(null);
    }

    void HatLevelUpdate(ProxyModelUpdateEvent bubbleEvent)
    {
        PlayerPM playerPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
        UpHatInfo sowInfo = UpHatPanel.GetHatInfo(playerPM.hatLevel);
        UpHatInfo succesInfo = UpHatPanel.GetHatInfo(playerPM.hatLevel + 1);
        // With no row for the current level, only the level label below is updated.
        if (sowInfo != null)
        {
            nowContain.RefressPanel(sowInfo);
            if (succesInfo != null)
            {
                UpHatInfo nextInfo = new UpHatInfo();
                // The bestHat bonus is in both totals, so it cancels out: 100 + 20 at this level
                // and 150 + 20 at the next show "+50".
                nextInfo.coinReward = succesInfo.coinReward - sowInfo.coinReward;
                // A coin row is hidden when its difference is 0.
                this.cell1.gameObject.SetActive(nextInfo.coinReward != 0);
                nextInfo.coinLimitPlus = succesInfo.coinLimitPlus - sowInfo.coinLimitPlus;
                this.cell2.gameObject.SetActive(nextInfo.coinLimitPlus != 0);
                if (nextInfo.coinLimitPlus > 0 && nextInfo.coinReward > 0)
                {
                    // Only when both coin differences are positive does the grid grow by one cell
                    // height, e.g. a default height of 80 and a cell of 40 give 120.
                    gridCont.sizeDelta = defautHeight + new Vector2(0, cell1.sizeDelta.y);
                }
                else
                {
                    gridCont.sizeDelta = defautHeight;
                }
                nextInfo.expLimitPlus = succesInfo.expLimitPlus - sowInfo.expLimitPlus;
                nextInfo.expReward = succesInfo.expReward - sowInfo.expReward;
                nextContain.RefressPanel(nextInfo);
                nextLvObj.SetActive(true);
            }
            else
            {
                // At the top level: dashes, the first cell shown, the second hidden, the default
                // grid size, and the max text Id set.
                nextContain.RefressPanel(null);
                this.cell1.gameObject.SetActive(true);
                this.cell2.gameObject.SetActive(false);
                this.gridCont.sizeDelta = defautHeight;
                nextLvObj.SetActive(false);
                maxText.Id = 19237;
            }
        }
        upGrade.Id = 18128;
        // Label is the localized text for Id 18128 with the raw hat level appended.
        upGrade.SetString(upGrade.LocalizationStr + playerPM.hatLevel);
    }

    public static UpHatInfo GetHatInfo(int level)
    {
        PlayerPM playerPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
        // The bestHat bonus is looked up again for every level requested, and is null when that
        // hat has no row.
        UpHatInfo eqipment = GetEquirementHatInfo(playerPM.bestHat);
        HatLevelInfo info = Singleton<StaticDataManager>.instance.getHatLevelInfo(level);
        // Returns null when the level has no row, even if an equipment bonus exists.
        if (info.ByteBuffer != null)
        {
            UpHatInfo fff = new UpHatInfo();
            if (eqipment != null)
            {
                fff.coinReward = info.CoinReward + eqipment.coinReward;
                fff.coinLimitPlus = info.CoinLimitPlus + eqipment.coinLimitPlus;
                fff.expLimitPlus = info.ExpLimitPlus + eqipment.expLimitPlus;
                fff.expReward = info.ExpReward + eqipment.expReward;
            }
            else
            {
                fff.coinReward = info.CoinReward;
                fff.coinLimitPlus = info.CoinLimitPlus;
                fff.expLimitPlus = info.ExpLimitPlus;
                fff.expReward = info.ExpReward;
            }
            return fff;
        }
        return null;
    }

    public static UpHatInfo GetEquirementHatInfo(int rid)
    {
        HatInfo info = Singleton<StaticDataManager>.instance.getHatInfo(rid);
        if (info.ByteBuffer != null)
        {
            UpHatInfo fff = new UpHatInfo();
            // Only the coin values come from the hat row; both exp fields stay 0.
            fff.coinReward = info.CashRewardAdd;
            fff.coinLimitPlus = info.CashLimitAdd;

            return fff;
        }
        return null;
    }
}
