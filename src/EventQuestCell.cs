/*
 * Renders one daily quest row from an EventQuestInfo: name, description, progress count, activity
 * and experience rewards, and a receive or go-to button chosen by the quest's state. SetCell binds
 * a new info, first detaching from the previous one, and subscribes to its state and count so
 * later changes repaint the row. Receive sends a reward request through the lobby client and shows
 * a waiting panel. Go-to closes the event screen by broadcasting EventPanel_Closed and, for the
 * chest task, opens the chest shop. A language change rebuilds the description.
 */
using Chiji.cache.proxy_model;
using Chiji.Gameplay.UI;
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Io.Dranonix.ChijiProtocol.Pb;

public class EventQuestCell : UICell
{
    const int ReceiveId = 70040;
    const int GotoId = 70002;
    /// <summary>
    /// Member values index GameObjectInventory, so their order must match the prefab's inventory
    /// list.
    /// </summary>
    enum EWidget
    {
        NameText,
        ActItem,//活跃
        ExpItem,
        DescText,
        ReceiveBtn,
        GotoBtn,

        CountWidget,
    }

    /// <summary>
    /// The bound quest. It is null until the first SetCell, and its listened values hold this
    /// cell's handlers until ClearInfo runs.
    /// </summary>
    private EventQuestInfo info;

    private LocalizationText nameText;
    private LocalizationText descText;
    private ItemCell actCell;
    private ItemCell expCell;
    private GameObject receiveBtn;
    private GameObject gotoBtn;

    private CountWidget countWidget;

    protected override bool Init()
    {
        GameObjectInventory gameObjectInventory = GetComponent<GameObjectInventory>();

        nameText = gameObjectInventory.GetComponent<LocalizationText>((int)EWidget.NameText);
        nameText.Initialize(m_window);
        descText = gameObjectInventory.GetComponent<LocalizationText>((int)EWidget.DescText);
        descText.Initialize(m_window);

        actCell = gameObjectInventory.AddComponent<ItemCell>((int)EWidget.ActItem);
        actCell.Initialize(m_window);
        expCell = gameObjectInventory.AddComponent<ItemCell>((int)EWidget.ExpItem);
        expCell.Initialize(m_window);

        countWidget = gameObjectInventory.AddComponent<CountWidget>((int)EWidget.CountWidget);
        countWidget.Initialize(m_window);

        receiveBtn = gameObjectInventory.Get((int) EWidget.ReceiveBtn);
        UIEventListener.Get(receiveBtn).SetEvent(UIEventType.PointerClick, OnReceiveBtnClicked);

        gotoBtn = gameObjectInventory.Get((int) EWidget.GotoBtn);
        UIEventListener.Get(gotoBtn).SetEvent(UIEventType.PointerClick, OnGotoBtnClicked);

        return base.Init();
    }

    protected override void RegisterListener()
    {
        SettingManager.instance.RegisterListener(ESettingType.Language, OnLanguageChanged);
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        SettingManager.instance.RemoveListener(ESettingType.Language, OnLanguageChanged);
        base.RemoveListener();
    }

    private void OnLanguageChanged()
    {
        UpdateDesc();
    }

    /// <summary>
    /// Acts only in the Done state, so a click made after the quest was received, or before it is
    /// finished, sends nothing.
    /// </summary>
    private void OnReceiveBtnClicked(UIEvent e)
    {
        if (info.state.Value == (int)ERewardState.Done)
        {
            //发送领取奖励
            HandleReceive();
        }
    }

    /// <summary>
    /// Only unfinished quests navigate; clicks in the Done and Received states are ignored.
    /// </summary>
    private void OnGotoBtnClicked(UIEvent e)
    {
        if (info.state.Value == (int)ERewardState.NotYet)
        {
            HandleGoto();
        }
    }

    /// <summary>
    /// Detaches from any earlier info first, since a rebound cell would otherwise still be driven
    /// by the old info. The static fields are written once. state and curCount are subscribed after
    /// the first paint, so the current values show at once.
    /// </summary>
    public override void SetCell(object obj)
    {
        ClearInfo();

        // Throws InvalidCastException if obj is not an EventQuestInfo; a null obj casts to null
        // and the next line then throws.
        info = (EventQuestInfo) obj;

        nameText.Id = info.nameId;

        countWidget.Cur = info.curCount.Value;
        countWidget.Max = info.maxCount;

        actCell.Set(info.actCount);
        expCell.Set(info.expCount);

        UpdateDesc();
        SetState(info.state.Value);

        info.state.OnValueChanged += OnStateChanged;
        info.curCount.OnValueChanged += OnCurCountChanged;
    }

    private void OnStateChanged(int pre, int cur)
    {
        SetState(cur);
    }

    private void OnCurCountChanged(int pre, int cur)
    {
        countWidget.Cur = info.curCount.Value;
    }

    /// <summary>
    /// Received hides both buttons, Done shows only receive and NotYet shows only go-to; any other
    /// value leaves the buttons as they were.
    /// </summary>
    public void SetState(int state)
    {
        switch ((ERewardState)state)
        {
            case ERewardState.Received:
                receiveBtn.SetActiveSafely(false);
                gotoBtn.SetActiveSafely(false);
                break;
            case ERewardState.Done:
                receiveBtn.SetActiveSafely(true);
                gotoBtn.SetActiveSafely(false);
                break;
            case ERewardState.NotYet:
                receiveBtn.SetActiveSafely(false);
                gotoBtn.SetActiveSafely(true);
                break;
        }
    }

    /// <summary>
    /// The listed progress types pass formatValue into the localized descId template, and login
    /// shows descId as it is. Any other type keeps whatever text was there. The method reads info,
    /// so it needs a prior SetCell.
    /// </summary>
    public void UpdateDesc()
    {
        switch ((DailyTaskType) info.type)
        {
            case DailyTaskType.DailytaskKillperson: //杀人数
            case DailyTaskType.DailytaskSolofight: //单排场次
            case DailyTaskType.DailytaskTeamfight: //组队场次
            case DailyTaskType.DailytaskFightrank: //名次
            case DailyTaskType.DailytaskFightmove: //移动
            case DailyTaskType.DailytaskFightalivetime://存活时间
            case DailyTaskType.DailytaskBuychest://购买宝箱
            case DailyTaskType.DailytaskAnyfight: //参加比赛
                descText.Format(info.descId, info.formatValue);
                break;
            case DailyTaskType.DailytaskLogin:
                descText.Id = info.descId;
                break;
        }
    }

    /// <summary>
    /// Chest tasks close the event screen, open the chest shop and announce it with two broadcasts.
    /// The fight-related types only close the screen, which EventPanel handles by returning through
    /// ReturnPanelContainer. Login tasks show a message box with only a confirm button.
    /// </summary>
    private void HandleGoto()
    {
        switch ((DailyTaskType)info.type)
        {
            case DailyTaskType.DailytaskBuychest://购买宝箱
                //关闭任务界面
                EventManager.instance.BroadCast(EventID.EventPanel_Closed);
                UIBase<ChestShopPanel>.CreateWindow("Exporter/UI/Lobby/Prefabs/SupplyPanel");
                EventManager.instance.BroadCast(EventID.ChestShopPanelOpen);
                EventManager.instance.BroadCast(EventID.EVT_OPEN_CHEST_SHOP);
                break;
            case DailyTaskType.DailytaskKillperson:
            case DailyTaskType.DailytaskSolofight:
            case DailyTaskType.DailytaskTeamfight:
            case DailyTaskType.DailytaskFightrank:
            case DailyTaskType.DailytaskFightmove:
            case DailyTaskType.DailytaskFightalivetime:
            case DailyTaskType.DailytaskAnyfight:
                //关闭任务界面
                EventManager.instance.BroadCast(EventID.EventPanel_Closed);
                break;
            case DailyTaskType.DailytaskLogin:
                MessageBox.Show(19059, 70065, EMsgBtnType.Confirm);
                break;
        }
    }

    /// <summary>
    /// Requests the quest reward by its task id, opens the WaitReceiveQuest waiting panel and logs
    /// an analytics event. The row itself changes only when info.state later changes.
    /// </summary>
    private void HandleReceive()
    {
        GetDailyTaskActivityParam param = new GetDailyTaskActivityParam();
        param.TaskRId = info.id;
        Packet packet = Packet.New((ushort)ProtocolId.ProtoGetdailytaskactivity, param);

        CtiLobbyClient.instance.Send(packet);
        
        WaitingPanel.TryOpen(WaitingID.WaitReceiveQuest);
        
        Umeng.Analytics.Event("MissionReward");
    }

    /// <summary>
    /// Removes both handlers from the current info; does nothing when no info is bound yet.
    /// </summary>
    private void ClearInfo()
    {
        if (info != null)
        {
            info.state.OnValueChanged -= OnStateChanged;
            info.curCount.OnValueChanged -= OnCurCountChanged;
        }
    }

    /// <summary>
    /// Unbinds before closing, so the info no longer holds a handler into this closed cell.
    /// </summary>
    public override void Close()
    {
        ClearInfo();
        base.Close();
    }

    /// <summary>
    /// A reward slot showing a count; Set writes only the number text, through
    /// NumericStringManager.
    /// </summary>
    class ItemCell : UIComponent
    {
        enum EWidget
        {
            Icon,
            CountText
        }

        private Image iconImage;
        private Text countText;

        protected override bool Init()
        {
            var gameObjectInventory = GetComponent<GameObjectInventory>();
            iconImage = gameObjectInventory.GetComponent<Image>((int) EWidget.Icon);
            countText = gameObjectInventory.GetComponent<Text>((int) EWidget.CountText);
            return base.Init();
        }

        public void Set(int count)
        {
            countText.text = NumericStringManager.instance.GetNumber(count);
        }
    }
}
