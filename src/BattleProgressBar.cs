/*
 * Shows a timed countdown bar for the host player. A StartProgress event starts the bar with a bar
 * type, target id and duration. Proxy-model update 23018 starts it instead with the configured
 * first-aid wait and no description or cancel button. StartProgress seeds the remaining and total
 * times and sets the static isStart flag. Update then drains the time each frame and draws the
 * fill and a whole-second label. StopProgress hides the bar and broadcasts the stop events, and
 * updates 23011 and 23017 end a running bar early.
 */
using Chiji;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Data;
using UnityEngine;
using UnityEngine.UI;
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.Network;

public class BattleProgressBar : UIComponent
{
    enum EWidget
    {
        FillImage,
        ProgressText,
        CancelBtn,
        DescRoot,
        DescText
    }

    public enum EProgressBarNetStatusType { AID = (int)EProgressBarType.Aid } // a bar started on the host's own request (OnStartProgress casts it to EProgressBarType)
    const int UseDescId = 16104;
    const int AidDescId = 16105;

    Image fillImage;
    Text progressText;
    GameObject cancelBtn;
    GameObject descRoot;
    LocalizationText descText;

    float curTime;
    float totalTime;
    float aidTime;

    CtiAbstractPlayer hostPlayer;

    EProgressBarType barType;

    /// <summary>
    /// Public and static, so it is shared by every instance and readable from other code. It
    /// becomes true only in StartProgress and false only in StopProgress.
    /// </summary>
    public static bool isStart = false;

    protected override bool Init()
    {
        GameObjectInventory goInventory = GetComponent<GameObjectInventory>();
        fillImage = goInventory.GetComponent<Image>((int)EWidget.FillImage);
        progressText = goInventory.GetComponent<Text>((int)EWidget.ProgressText);
        cancelBtn = goInventory.Get((int)EWidget.CancelBtn);
        descRoot = goInventory.Get((int)EWidget.DescRoot);
        descText = goInventory.GetComponent<LocalizationText>((int)EWidget.DescText);
        descText.Initialize(m_window);
        SetActive(false);
        UIEventListener.Get(cancelBtn).SetEvent(UIEventType.PointerClick, OnCancelBtnClick);

        // The host entity is captured once here. If there is no host at Init, hostPlayer stays
        // null and Update calls StopProgress on every frame.
        if (CtiPlayerManager.instance.HostPlayer != null)
        {
            hostPlayer = CtiPlayerManager.instance.HostPlayer.playerEntity;
        }
        // The aid duration is read once from the fight-scene config and reused by every bar
        // started from update 23018.
        aidTime = StaticDataManager.instance.GetFightSceneConfig().FirstAidWaitTime;
        return base.Init();
    }

    protected override void RegisterListener() {
        EventManager.instance.RegisterListener<int,int,float>(EventID.BattleProgressBar_StartProgress, OnStartProgress);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23018].BubbleEventHandler += OnStartAidUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23011].BubbleEventHandler += OnUseItemStateUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23017].BubbleEventHandler += OnUseItemStateUpdate;
    }

    protected override void RemoveListener() {
        EventManager.instance.RemoveListener<int,int,float>(EventID.BattleProgressBar_StartProgress, OnStartProgress);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23018].BubbleEventHandler -= OnStartAidUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23011].BubbleEventHandler -= OnUseItemStateUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23017].BubbleEventHandler -= OnUseItemStateUpdate;
    }

    void OnCancelBtnClick(UIEvent e)
    {
        // barType holds the type from the most recent OnStartProgress. Aid bars from
        // OnStartAidUpdate leave it unchanged, but they also hide this button.
        CtiCommoncmd.instance.SendCancelBar(barType);
    }

    void OnStartProgress(int type, int id, float time) 
    {
        // The button is shown again because OnStartAidUpdate may have hidden it. The description
        // root is switched on only inside SetDesc, when its lookup succeeds.
        cancelBtn.SetActiveSafely(true);
        barType = (EProgressBarType)type;
        SetDesc(barType,id);
        StartProgress(time);
    }

    void OnStartAidUpdate(ProxyModelUpdateEvent bubbleevent) 
    {
        descRoot.SetActiveSafely(false);
        cancelBtn.SetActiveSafely(false);
        StartProgress(aidTime);
    }

    void SetDesc(EProgressBarType type, int id)
    {
        // For Aid the id is a remote-player key, and the text shows that player's nickname. For
        // UseItem the id is an item id, and the text shows the item's name. Any other type, or a
        // failed lookup, leaves the description as it was.
        switch (type)
        {
            case EProgressBarType.Aid:
                Chiji.cache.proxy_model.RemoteFightPlayerPM remotePlayer = null;
                if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(id, out remotePlayer)) {
                    descRoot.SetActiveSafely(true);
                    descText.Format(AidDescId, remotePlayer.nickname);
                }
                break;
            case EProgressBarType.UseItem:
                ItemDataManager.ItemDataCtx itemData = ItemDataManager.instance.GetItem(id);
                if (itemData != null) {
                    descRoot.SetActiveSafely(true);
                    descText.Format(UseDescId, itemData.msName);
                }
                break;
        }
    }

    void OnUseItemStateUpdate (ProxyModelUpdateEvent bubbleevent)
    {
        // The flag check stops these updates from hiding the bar and broadcasting stop events when
        // no bar is running.
        if (isStart) {
            StopProgress();
        }
    }

    void StartProgress(float time) 
    {
        // Both times start equal, so the fill begins at 1 and falls toward 0.
        totalTime = time;
        curTime = time;
        isStart = true;
        SetActive(true);
    }

    void StopProgress() {
        isStart = false;
        SetActive(false);
        // Listeners get the stop event first, then a supply-use forecast whose three values are
        // all zero.
        EventManager.instance.BroadCast(EventID.BattleProgressBar_StopProgress);
        EventManager.instance.BroadCast<int,float,float>(EventID.BattleMainPanel_SupplyUse_Forecast, 0,0,0);
    }

    void Update()
    {
        // This runs before the countdown. StopProgress clears isStart, so a missing or dead host
        // also skips the rest of this frame's countdown.
        if (hostPlayer == null || hostPlayer.playerState == EPlayerState.E_PLAYER_ST_DEAD) {
            StopProgress();
        }
        if (isStart) {
            curTime -= Time.deltaTime;
            // The label truncates and adds one: 2.3 seconds left shows 3, and 0.4 seconds left
            // shows 1.
            progressText.text = NumericStringManager.instance.GetNumber((int)curTime+1);
            fillImage.fillAmount = curTime/totalTime;
            if(curTime < 0) {
                StopProgress();
            }
        }
    }
}
