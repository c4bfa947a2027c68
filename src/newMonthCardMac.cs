/*
 * Drives a card offer panel and its lobby entry button. Clicking MonthCardRoot creates the panel
 * window and broadcasts MonthCardPanelOpen. MonthCardPanel then sends request 8067 if it was
 * hidden, picks the offer from the static Mvp map, builds a 3D model view once, fills the price
 * and benefit texts and shows itself. Proxy-model events 20037 and 20038 re-run UpdateUI on the
 * panel and SetRedPoint on the button; both read the player's mvpRewardCount and
 * mvpDiscountRemainTime. Purchase buttons go to IAPPurchaser, the get button sends 8068, and
 * Update refreshes two countdown texts once per second.
 */
using SA.Common;
using UnityEngine;
using UnityEngine.UI;
using Chiji.cache.proxy_model;
using Chiji.Network;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.IAP;
using io.dranonix.chiji.fbs;
using Chiji.Game.Data;

public class MonthCardPanel : UIBase<MonthCardPanel>
{
    private enum EWidget
    {
        ReturnBtn,
        RemainTime,
        RewardObj,
        GoldGetDesc,
        GoldNum,
        GetBtn,
        BuffOneDesc,
        BuffTwoDesc,
        RenewTime,
        PriceReal,
        PriceDiscount,
        RenewBtn,
        BuyBtn,
        Line,
        TimeContain,
        GetDiscText
    }
    public MonthCardPanel()
    { }

    protected override void SetUIObject()
    {
        // Sets the camera of the window loaded from this panel's prefab path to the shared UI
        // camera.
        var scene3D = Singleton<UIWindowManager>.instance.GetWindow("Exporter/UI/Lobby/Prefabs/OrderRewardPanel", false);
        scene3D.SetCamera(Singleton<UIWindowManager>.instance.m_uiBaseCamera);

        var closeObj = inventory.Get((int)EWidget.ReturnBtn);
        UIEventListener.Get(closeObj).SetEvent(UIEventType.PointerClick, ReturnClick);
        remainTime = inventory.GetComponent<LocalizationText>((int)EWidget.RemainTime);
        remainTime.Initialize(m_window);
        HeroParent = inventory.Get((int)EWidget.RewardObj);
        goldDesc = inventory.GetComponent<LocalizationText>((int)EWidget.GoldGetDesc);
        goldDesc.Initialize(m_window);
        goldNum = inventory.GetComponent<Text>((int)EWidget.GoldNum);
        getBtn = inventory.Get((int)EWidget.GetBtn);
        UIEventListener.Get(getBtn).SetEvent(UIEventType.PointerClick, GetClick);
        Buff1Desc = inventory.GetComponent<LocalizationText>((int)EWidget.BuffOneDesc);
        Buff1Desc.Initialize(m_window);
        Buff2Desc = inventory.GetComponent<LocalizationText>((int)EWidget.BuffTwoDesc);
        Buff2Desc.Initialize(m_window);
        RenewTime = inventory.GetComponent<Text>((int)EWidget.RenewTime);
        PriceReal = inventory.GetComponent<LocalizationText>((int)EWidget.PriceReal);
        PriceReal.Initialize(m_window);
        RealText = PriceReal.gameObject.GetComponent<Text>();
        PriceDiscount = inventory.GetComponent<LocalizationText>((int)EWidget.PriceDiscount);
        PriceDiscount.Initialize(m_window);
        RenewBtn = inventory.Get((int)EWidget.RenewBtn);
        UIEventListener.Get(RenewBtn).SetEvent(UIEventType.PointerClick, BenewBtnClick);
        BuyBtn = inventory.Get((int)EWidget.BuyBtn);
        UIEventListener.Get(BuyBtn).SetEvent(UIEventType.PointerClick, BuyBtnClick);
        Line = inventory.GetComponent<RectTransform>((int)EWidget.Line);
        timeContain = inventory.Get((int)EWidget.TimeContain);
        getDiscText = inventory.Get((int)EWidget.GetDiscText);
        // Hidden after wiring; PanelOpen is what shows it.
        this.SetActive(false);
        base.SetUIObject();
    }

    /// <summary>
    /// mvpReal and mvpDiscount are only assigned in RefressPanelUI, so both purchase buttons rely
    /// on the panel having been opened first.
    /// </summary>
    private void BuyBtnClick(UIEvent obj)
    {
        if (null != IAPPurchaser.instance)
        {
            IAPPurchaser.instance.BuyConsumable(mvpReal.GoogleID);
            Umeng.Analytics.Event("MonthCard1");
        }
    }

    private void BenewBtnClick(UIEvent obj)
    {
        if (null != IAPPurchaser.instance)
        {
            IAPPurchaser.instance.BuyConsumable(mvpDiscount.GoogleID);
            Umeng.Analytics.Event("MonthCard2");
        }
    }

    private void GetClick(UIEvent obj)
    {
        // Sends an empty request; the panel changes only when a later proxy-model event calls
        // UpdateUI.
        Packet packet = Packet.Empty(8068);
        CtiLobbyClient.instance.Send(packet, true);
    }

    private void ReturnClick(UIEvent obj)
    {
        ReturnPanelContainer.GetInstance().Return();
        this.SetActive(false);
    }

    protected override void RegisterListener()
    {
        // Both proxy-model events run the same UpdateUI; RemoveListener must detach all three
        // registrations.
        Singleton<EventManager>.instance.RegisterListener(EventID.MonthCardPanelOpen, PanelOpen);
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20038].BubbleEventHandler += UpdateUI;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20037].BubbleEventHandler += UpdateUI;
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        Singleton<EventManager>.instance.RemoveListener(EventID.MonthCardPanelOpen, PanelOpen);
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20038].BubbleEventHandler -= UpdateUI;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20037].BubbleEventHandler -= UpdateUI;
        base.RemoveListener();
    }

    private void RefressPanelUI()
    {
        // Takes the first map entry that has data and a Discount other than 1 as the full-price
        // offer, and its RelevanceID entry as the renewal offer. mvpReal is assigned on every
        // step, so if nothing matches it ends as the last entry visited and the texts stay as they
        // were.
        var iter = StaticDataManager.instance.getMvpMap().GetEnumerator();
        while(iter.MoveNext())
        {
            mvpReal = iter.Current.Value;   
            if(mvpReal.ByteBuffer !=null && mvpReal.Discount != 1)
            {
                mvpDiscount = StaticDataManager.instance.getMvp(mvpReal.RelevanceID);
                PriceReal.Format(70060, mvpReal.RealMoney);
                goldDesc.Format(70055, mvpReal.RealMoney, mvpReal.Gold, mvpReal.GoldDay, mvpReal.LengthOfTime);
                // Rates are fractions shown as percent: 0.25 gives "25%".
                Buff1Desc.Format(70171, mvpReal.EverySilver*100f + "%");
                Buff2Desc.Format(70172, mvpReal.MaxSilverPlus*100f + "%");
                // The camera and model are built only once and survive reopening until Close
                // destroys them.
                if (null == cameraHero)
                {
                    Camera outCamera;
                    cameraHero = mShowCharacter.CreateCamera(out outCamera);
                    outCamera.depth = 9;
                    outCamera.gameObject.AddComponent<ModelRotate>();
                    MonoExtension.SetParent(cameraHero, HeroParent);
                }
                if (null == rewardHero)
                {
                    GameObject prefab = ResourceManager.instance.GetPrefab(mvpReal.Model, false);	
                    rewardHero = GameObject.Instantiate(prefab) as GameObject;
                    rewardHero.transform.localScale *= 0.88f;
                    MonoExtension.SetParent(rewardHero, HeroParent);
                    // The model is shrunk to 88%, moved 52 right and 6 up in its parent's space,
                    // and given a 1x2x1 collider centred one unit up.
                    rewardHero.transform.localPosition += new Vector3(52, 6, 0);
                    var box = rewardHero.AddComponent<BoxCollider>();
                    box.center = new Vector3(0, 1, 0);
                    box.size = new Vector3(1, 2, 1);
                }
                // The renewal price text is filled only when the RelevanceID lookup returned data.
                if(mvpDiscount.ByteBuffer !=null)
                {
                    PriceDiscount.Format(70061, mvpDiscount.RealMoney);
                }
                break;
            }
        }
        // UpdateUI ignores its argument, so null is passed here.
        this.UpdateUI(null);
    }

    /// <summary>
    /// Returns the first discounted entry only while the player's discount time is positive;
    /// otherwise an empty Mvp with no ByteBuffer, which callers can test for.
    /// </summary>
    public static Mvp getMvp()
    {
        PlayerPM player = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
        if (player.mvpDiscountRemainTime > 0)
        {
            var iter = StaticDataManager.instance.getMvpMap().GetEnumerator();
            while (iter.MoveNext())
            {
                Mvp mvp = iter.Current.Value;
                if (mvp.ByteBuffer != null && mvp.Discount != 1)
                {
                    return mvp;
                }
            }
        }
        return new Mvp();
    }

    private void UpdateUI(ProxyModelUpdateEvent bubbleEvent)
    {
        PlayerPM player = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
        // The get button, gold amount and its label appear only while mvpRewardCount is positive.
        // The amount is written only when mvpReal has data: GoldDay 100 with 3 pending gives
        // "X300".
        getBtn.SetActive(player.mvpRewardCount > 0);
        goldNum.SetActiveSafely(player.mvpRewardCount > 0);
        getDiscText.SetActive(player.mvpRewardCount > 0);
        if (mvpReal.ByteBuffer != null)
            goldNum.text = "X" + (mvpReal.GoldDay * player.mvpRewardCount);

        // Renew and buy are exclusive: renew while discount time remains, buy otherwise.
        RenewBtn.SetActive(player.mvpDiscountRemainTime > 0);
        BuyBtn.SetActive(player.mvpDiscountRemainTime <= 0);

        Line.gameObject.SetActive(player.mvpDiscountRemainTime > 0);
        PriceDiscount.SetActive(player.mvpDiscountRemainTime > 0);

        // The line is resized to the real-price text's preferred width plus 10, keeping its
        // height.
        Line.sizeDelta = new UnityEngine.Vector2(RealText.preferredWidth + 10, Line.sizeDelta.y);
        
        if (player.mvpDiscountRemainTime <= 0)
        {
            timeContain.SetActive(false);
            remainTime.SetActive(false);
        }
        else if (timeReal != player.mvpDiscountRemainTime)
        {
            // Countdowns reset only when the server value differs from the last one seen, so
            // repeated events with the same value leave the running timers alone.
            timeReal = player.mvpDiscountRemainTime;
            // The reward countdown is the discount time minus the extra days, from GetRemainTime;
            // when that is not positive its label is hidden.
            timeTemp = GetRemainTime(timeReal, mvpReal);
            if(timeTemp <= 0)
            {
                remainTime.SetActive(false);
            } 
            else
            {
                timeDataGet.SetRemainTime(timeTemp);
                RefressGetTime();
            }
            
            timeDataDiscount.SetRemainTime(timeReal);
            RefressDiscountTime();
        }
    }

    /// <summary>
    /// Subtracts (DiscountTime - LengthOfTime) days, in seconds, from total: with total 2,592,000,
    /// DiscountTime 33 and LengthOfTime 30, the result is 2,592,000 - 259,200 = 2,332,800.
    /// </summary>
    public static int GetRemainTime(int total, Mvp mvp)
    {
        return total - (mvp.DiscountTime - mvp.LengthOfTime)*24*60*60;
    }
    
    private void PanelOpen()
    {
        // The request and PanelType are set only when opening from hidden, while the texts are
        // refreshed on every open.
        if (!this.gameObject.activeSelf)
        {
            PanelType = PanelType.MonthCardPanel;
            Packet packet = Packet.Empty(8067);
            CtiLobbyClient.instance.Send(packet, true);
        }
        RefressPanelUI();
        this.SetActive(true);
    }

    public override void Close()
    {
        // Destroying and nulling lets the next RefressPanelUI rebuild the model and camera.
        if(null != rewardHero)
        {
            GameObject.Destroy(rewardHero);
            rewardHero = null;
        }
        if(null != cameraHero)
        {
            GameObject.Destroy(cameraHero);
            cameraHero = null;
        }
        base.Close();
    }
    
    private void Update()
    {
        timeChange += Time.deltaTime;
        // Acts at most once per second of accumulated frame time; the counter resets to 0,
        // dropping any overshoot.
        if(timeChange < 1f)
            return;
        timeChange = 0;
        // Each countdown text is refreshed only while its last-set seconds are positive.
        if(timeReal > 0)
        {
            RefressDiscountTime();
        }
        if(timeTemp > 0)
        {
            RefressGetTime();
        }
    }

    private void RefressDiscountTime()
    {
        RenewTime.text = timeDataDiscount.GetRemainTimeFormatWithDays();
        timeContain.SetActive(true);
    }

    private void RefressGetTime()
    {
        // The label id is set before LocalizationStr is read, then the formatted time is appended
        // after a colon.
        remainTime.Id = 70050;
        remainTime.SetString(remainTime.LocalizationStr + ":" +timeDataGet.GetRemainTimeFormatWithDays());
        remainTime.SetActive(true);
    }

    private Text goldNum;
    private LocalizationText remainTime;
    private GameObject HeroParent;
    
    private LocalizationText goldDesc;
    private LocalizationText Buff1Desc;
    private LocalizationText Buff2Desc;
    private Text RenewTime;
    private LocalizationText PriceReal;
    private Text RealText;
    private LocalizationText PriceDiscount;

    private ShowCharacter mShowCharacter = new ShowCharacter();
    private GameObject rewardHero;
    private GameObject cameraHero;
    private GameObject getBtn;
    private GameObject RenewBtn;
    private GameObject BuyBtn;
    private RectTransform Line;
    private GameObject timeContain;
    private LocalTime timeDataDiscount = new LocalTime();
    private LocalTime timeDataGet = new LocalTime();
    private GameObject getDiscText;
    /// <summary>
    /// Last discount remaining time taken from the player, used by UpdateUI to detect changes.
    /// </summary>
    private int timeReal = 0;
    /// <summary>
    /// Reward remaining time derived by GetRemainTime at the last change.
    /// </summary>
    private int timeTemp = 0;
    private float timeChange = 0;
    /// <summary>
    /// Full-price offer chosen in RefressPanelUI; mvpDiscount holds its RelevanceID entry.
    /// </summary>
    private Mvp mvpReal;
    private Mvp mvpDiscount;
}

/// <summary>
/// Lobby button for the panel: it shows a red point while rewards are pending and an effect while
/// discount time remains.
/// </summary>
public class MonthCardRoot : UIBase<MonthCardRoot>
{

    private enum EWidget
    {
        RedPoint,
        Effect,
    }

    private GameObject RedPoint;
    private GameObject Effect;

    public MonthCardRoot()
    {
    }

    protected override void SetUIObject()
    {
        UIEventListener.Get(this.gameObject).SetEvent(UIEventType.PointerClick, OpenPanel);
        RedPoint = inventory.Get((int)EWidget.RedPoint);
        Effect = inventory.Get((int)EWidget.Effect);
        // Called with null to set the initial state before any event arrives.
        SetRedPoint(null);
        base.SetUIObject();
    }

    protected override void RegisterListener()
    {
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20038].BubbleEventHandler += SetRedPoint;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20037].BubbleEventHandler += SetRedPoint;
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20038].BubbleEventHandler -= SetRedPoint;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20037].BubbleEventHandler -= SetRedPoint;
        base.RemoveListener();
    }

    private void SetRedPoint(ProxyModelUpdateEvent bubbleEvent)
    {
        PlayerPM player = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
        RedPoint.SetActive(player.mvpRewardCount > 0);
        Effect.SetActive(player.mvpDiscountRemainTime > 0);
    }
    
    private void OpenPanel(UIEvent obj)
    {
        // MonthCardPanel listens for MonthCardPanelOpen in its RegisterListener and runs PanelOpen
        // when it arrives.
        UIBase<MonthCardPanel>.CreateWindow("Exporter/UI/Lobby/Prefabs/OrderRewardPanel");
        Singleton<EventManager>.instance.BroadCast(EventID.MonthCardPanelOpen);
    }
}
