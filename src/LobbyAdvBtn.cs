/*
 * Drives a lobby button for rewarded video ads. It shows a cooldown until the server-given next
 * time, the reward amount and the remaining daily views, and it plays a video on click. Handlers
 * registered in RegisterListener read the proxy model's adv data and refresh the fields, and Init
 * sends a fetch request. Visibility needs all three enable flags true: the proxy toggle, video
 * readiness and the daily limit. UpdateFloat ticks the countdown and polls readiness, while a
 * static needSendFetch flag makes the next click fetch again.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using UnityEngine;
using UnityEngine.UI;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Game.Data;

public class LobbyAdvBtn : UIComponent, IUpdatable {
    /// <summary>
    /// Indices into the GameObjectInventory on this object; they are cast to int, so their order
    /// must match its slots.
    /// </summary>
    private enum EWidget{
        TimeText,
        RewardCountText,
        Btn,
        EnableRoot,
        LeftText,
    }

    /// <summary>
    /// Each member indexes enableFlags; Count only sizes the array and must stay last.
    /// </summary>
    private enum EEnableFlag{
        Proxy,
        AdvSystem,
        LimitCount,
        Count,
    }

    private const int LeftTextId = 19331;
    private const string LeftTextFormat = "{0} {1}";
    private const int LimitMsgId = 127;
    private const int CloseMsgId = 125;
    private const int FetchMsgId = 8066;

    Text timeText;
    Text rewardCountText;
    GameObject enableRoot;
    Text leftText;

    float leftTime;
    int preTime;
    bool isStart;

    int maxCount;
    int rewardCount;

    bool canClick = true;

    /// <summary>
    /// Starts all false, so the button counts as disabled until every condition has been set true.
    /// </summary>
    bool[] enableFlags = new bool[(int)EEnableFlag.Count];

    /// <summary>
    /// Static, so it is shared by every instance and outlives any single button.
    /// </summary>
    static bool needSendFetch = false;

    protected override bool Init()
    {
        var controller = GetComponent<GameObjectInventory>();
        timeText = controller.GetComponent<Text>((int)EWidget.TimeText);
        leftText = controller.GetComponent<Text>((int)EWidget.LeftText);
        enableRoot = controller.Get((int)EWidget.EnableRoot);
        rewardCountText = controller.GetComponent<Text>((int)EWidget.RewardCountText);
        var btn = controller.Get((int)EWidget.Btn);
        UIEventListener.Get(btn).SetEvent (UIEventType.PointerClick, OnClick);

        // maxCount and rewardCount are still 0 here, so the remaining count reads minus the daily
        // count until OnAdvDataUpdate fills them.
        UpdateLeftTime();
        UpdateReward();

        SendFetch();

        // Forces these two flags false until server data arrives; SetEnableFlag returns early when
        // a flag already holds the value.
        SetEnableFlag(EEnableFlag.Proxy, false);
        SetEnableFlag(EEnableFlag.LimitCount, false);

        return base.Init();
    }

	protected override void RegisterListener(){
        Singleton<SettingManager>.instance.RegisterListener(ESettingType.Language, OnLanguageChanged);
        Singleton<EventManager>.instance.RegisterListener<int>(EventID.MsgBox_MessageListener_Opened, OnMessageListenerOpened);
        // Each += here must be matched by the -= in RemoveListener, or a removed component would
        // keep receiving updates.
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[33002].BubbleEventHandler += OnAdvDailyCountUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[33003].BubbleEventHandler += OnAdvNextTimeUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[33004].BubbleEventHandler += OnAdvResultUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[33005].BubbleEventHandler += OnAdvDataUpdate;

		base.RegisterListener();
	}

	protected override void RemoveListener(){
        Singleton<SettingManager>.instance.RemoveListener(ESettingType.Language, OnLanguageChanged);
        Singleton<EventManager>.instance.RemoveListener<int>(EventID.MsgBox_MessageListener_Opened, OnMessageListenerOpened);
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[33002].BubbleEventHandler -= OnAdvDailyCountUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[33003].BubbleEventHandler -= OnAdvNextTimeUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[33004].BubbleEventHandler -= OnAdvResultUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[33005].BubbleEventHandler -= OnAdvDataUpdate;

		base.RemoveListener();
	}

    void OnLanguageChanged(){
        UpdateReward();
    }

    /// <summary>
    /// Fetches again when a message box with either of these ids opens, so the counts come back
    /// from the server.
    /// </summary>
    void OnMessageListenerOpened(int msgId){
        if(msgId == LimitMsgId || msgId == CloseMsgId){
            SendFetch();
        }
    }

    void OnAdvDataUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        var data = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().AdvPM().advData;
        maxCount = data.DailyLimit;
        rewardCount = data.Count;
        UpdateReward();
        // Applied after UpdateReward, so LimitCount has already been recomputed with the new
        // maxCount.
        SetEnableFlag(EEnableFlag.Proxy, data.Toggle);
    }

    void OnAdvResultUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        var goods = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().AdvPM().advResultTrigger.Goods;
        // Only a single-goods result is checked. If its amount differs from the shown rewardCount,
        // the next click fetches fresh data.
        if(goods.Count == 1){
            if(goods[0].Count != rewardCount){
                needSendFetch = true;
            }
            Umeng.Analytics.Event("AdReward");
        }
    }

    void OnAdvNextTimeUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        UpdateLeftTime();
    }

    void OnAdvDailyCountUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        UpdateReward();
    }

    void OnClick(UIEvent obj)
    {
        // Ignores clicks during the cooldown, and while any enable flag is false.
        if(GetLeftSeconds() > 0 || !canClick){
            return;
        }

        AdmobCtrl.instance.PlayRewardVideo();
        Umeng.Analytics.Event("ClickAd");

        if(needSendFetch){
            needSendFetch = false;
            SendFetch();
        }
    }

    static float GetLeftSeconds(){
        // Adds advNextTime seconds to 1970-01-01 converted to local time, then subtracts now; a
        // next time 60 s ahead gives 60, and a past one gives a negative value.
        var tzTime = System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
        var timespan = System.TimeSpan.FromSeconds(Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().AdvPM().advNextTime);
        return (float)tzTime.Add(timespan).Subtract(System.DateTime.Now).TotalSeconds;
    }

    void UpdateLeftTime(){
        leftTime = GetLeftSeconds();
        // The countdown runs only while positive; after that, UpdateFloat decrements leftTime
        // rather than rereading the clock.
        isStart = leftTime > 0;
        RefreshLeftTimeText();
    }

    public void UpdateFloat (float deltaTime)
    {
        if(isStart){
            leftTime -= deltaTime;
            RefreshLeftTimeText();
        }
            
        // Polled every tick; SetEnableFlag ignores unchanged values, so this is cheap when
        // readiness is steady.
        SetEnableFlag(EEnableFlag.AdvSystem, AdmobCtrl.instance.IsRewardVideoReady());
    }

    void RefreshLeftTimeText(){
        // Once time runs out, this shows the enabled content, hides the timer and stops ticking.
        if(leftTime < 0){
            enableRoot.SetActiveSafely(true);
            timeText.SetActiveSafely(false);
            isStart = false;
        }
        else if(Mathf.CeilToInt(leftTime) != preTime){
            preTime = Mathf.CeilToInt(leftTime);
            enableRoot.SetActiveSafely(false);
            timeText.SetActiveSafely(true);
            timeText.text = Singleton<NumericStringManager>.instance.GetTime(preTime);
        }
    }

    void UpdateReward()
    {
        int dailyCount = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().AdvPM().advDailyCount;
        rewardCountText.text = Singleton<NumericStringManager>.instance.GetNumber(rewardCount);
        leftText.SetTextSafely(string.Format(LeftTextFormat, 
            Singleton<StaticDataManager>.instance.GetLocalizationText(LeftTextId), maxCount - dailyCount));
        // With a limit of 5 and 3 watched, this shows 2 and keeps LimitCount true; at 5 watched
        // the flag turns false and hides the button.
        SetEnableFlag(EEnableFlag.LimitCount, dailyCount < maxCount);
    }

    void SetEnableFlag(EEnableFlag type, bool flag){
        if(enableFlags[(int)type] == flag){
            return;
        }

        enableFlags[(int)type] = flag;
        // Recomputes from all flags: any false one hides the component and blocks clicks, and only
        // all true shows it.
        canClick = true;
        for (int i = 0; i < enableFlags.Length; i++) {
            if(!enableFlags[i]){
                SetActive(false);
                canClick = false;
                return;
            }
        }
        SetActive(true);
    }

    void SendFetch()
    {
        // Sends a packet with no body and no callback, so nothing here waits for a reply.
        var p = Packet.Empty(FetchMsgId);
        CtiBaseNetworkClient<CtiLobbyClient>.instance.Send(p, true, null);
    }
}
