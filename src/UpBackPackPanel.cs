/*
 * Shows the player's backpack capacity, the gain from the next backpack level and how much
 * backpack upgrade currency the player holds. SetUIObject caches the widgets and calls InitData,
 * which writes the top capacity total and then fills the other fields through RefressBag.
 * Proxy-model handlers keyed 20016 and 20017 rerun BagLevelUpdate and ChangeShowNum when player
 * data changes. RefressBag calls both with a null event, so neither may read its argument.
 * Capacity numbers come from GetCashData and GetBagEquipemt, which both return 0 when a table row
 * is absent.
 */
using Chiji.cache.proxy_model;
using Chiji.Game.Data;
using Chiji.Gameplay.UI;
using Chiji.Network;
using io.dranonix.chiji.fbs;
using UnityEngine;
using UnityEngine.UI;

public class UpBackPackPanel : UIBase<UpBackPackPanel>
{
    /// <summary>
    /// Each value is cast to int and used as an index into inventory, so the order here must match
    /// the order of the entries there.
    /// </summary>
    private enum EWidget
    {
        NowNum,
        TotalText,
        NextText,
        NextLvObj,
        MaxText,
        BagNum,
    }
    Text nowNum;
    Text NextText;
    LocalizationText total;
    GameObject nextLv;
    LocalizationText maxLv;
    Text bagNumText;
    protected override void SetUIObject()
    {
        this.nowNum = inventory.GetComponent<Text>((int)EWidget.NowNum);
        this.total = inventory.GetComponent<LocalizationText>((int)EWidget.TotalText);
        this.total.Initialize(m_window);
        this.NextText = inventory.GetComponent<Text>((int)EWidget.NextText);
        this.nextLv = inventory.Get((int)EWidget.NextLvObj);
        this.maxLv = inventory.GetComponent<LocalizationText>((int)EWidget.MaxText);
        this.maxLv.Initialize(m_window);
        this.bagNumText = inventory.GetComponent<Text>((int)EWidget.BagNum);
        // Must run after every field above is assigned, because RefressBag writes to each of them.
        InitData();
        base.SetUIObject();
    }

    protected override void RegisterListener()
    {
        // RemoveListener must detach the same two keys, or these handlers stay attached to the
        // shared proxy-model handlers.
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20016].BubbleEventHandler += BagLevelUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20017].BubbleEventHandler += ChangeShowNum;
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20016].BubbleEventHandler -= BagLevelUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20017].BubbleEventHandler -= ChangeShowNum;
        base.RemoveListener();
    }

    private void ChangeShowNum(Chiji.Network.ProxyModelUpdateEvent bubbleEvent)
    {
        PlayerPM playerPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
        GameConfig gameConfig = Singleton<StaticDataManager>.instance.GetGameConfig();
        // Checking the key first means a player holding none of Cash4RId sees 0 instead of getting
        // a KeyNotFoundException.
        if (playerPM.chipMap.ContainsKey(gameConfig.Cash4RId))
        {
            bagNumText.text = playerPM.chipMap[gameConfig.Cash4RId].ToString();
        }
        else
        {
            bagNumText.text = "0";
        }
    }

    public void RefressBag()
    {
        BagLevelUpdate(null);
        ChangeShowNum(null);
    }

    void BagLevelUpdate(ProxyModelUpdateEvent bubbleEvent)
    {
        PlayerPM playerPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
        int sow = UpBackPackPanel.GetBagEquipemt(playerPM.bestBackpack);
        // Current capacity is the level-table value plus the bonus of the best backpack; for
        // example a level value of 20 and a bonus of 5 give 25.
        int succes = UpBackPackPanel.GetCashData(playerPM.backpackLevel) + sow;
        nowNum.text = succes.ToString();
        int next = UpBackPackPanel.GetCashData(playerPM.backpackLevel + 1);
        if (next > 0)
        {
            // The backpack bonus is added back so that only the level-table step shows: with a
            // next-level value of 30, 30 - 25 + 5 gives "+10".
            NextText.text = "+" + (next - succes + sow);
            nextLv.SetActive(true);
        }
        else
        {
            nextLv.SetActive(false);
            this.maxLv.Id = 19237;
            NextText.text = "-----";
        }
    }


    void InitData()
    {
        int max = Singleton<StaticDataManager>.instance.GetBackPackLevelInfoMap().Count;
        total.Id = 18131;
        // Appends the capacity of level max - 1 to the localized text for Id 18131, so the levels
        // are taken to run from 0 to Count - 1.
        total.SetString(total.LocalizationStr + GetCashData(max - 1));
        RefressBag();
    }

    public static int GetCashData(int level)
    {
        BackpackLevelInfo info = Singleton<StaticDataManager>.instance.getBackPackLevelInfo(level);
        // A table entry with a null ByteBuffer is treated as a missing row and gives 0.
        if (info.ByteBuffer != null)
        {
            return info.SpacePlus;
        }
        return 0;
    }

    public static int GetBagEquipemt(int rid)
    {
        BackpackInfo info = Singleton<StaticDataManager>.instance.getBackPackInfo(rid);
        if (info.ByteBuffer != null)
        {
            return info.SpaceAdd;
        }
        return 0;
    }
}
