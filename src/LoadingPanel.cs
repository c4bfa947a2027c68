/*
 * Runs the battle loading screen, which shows load percent, the number of players done loading
 * against the number of remote players, a countdown, and one rotating guide page. CreateWindow
 * builds the window and attaches this component. Init binds widgets by EWidget index, fills the
 * player total and the countdown start, and picks the guide set by mode. Listeners update the
 * percent from LoadProgress broadcasts and show the finish label on LoadFinished. They also
 * refresh the done count on fight-scene model updates and hide the panel when the battle starts.
 */
using io.dranonix.chiji_protocol;
using Chiji.Game.Data;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LoadingPanel : UIComponent
{
    /// <summary>
    /// Values are used as indices into the root GameObjectInventory, so their order must match the
    /// prefab's slot order.
    /// </summary>
    private enum EWidget
    {
        PercentText,
        TipText,
        CurCountText,
        MaxCountText,
        HelpBtn,
        FinishLabel,
        TimeText,
        GuideInventory,
        TitanGuideInventory,
    }

    private const string windowPath = "Exporter/UI/Battle/Prefab/LoadingPanel";

    private Text percentText;
    private LocalizationText tipText;
    private Text curCountText;
    private Text maxCountText;

    private GameObject finishObj;

    private GameObjectInventory guideInventory;
    private GameObjectInventory titanGuideInventory;

    private Text timeText;
    private float curTime = 60f;

    public static LoadingPanel CreateWindow()
    {
        UIWindow window = UIWindowManager.instance.CreateWindow(windowPath, false);
        LoadingPanel comp = window.gameObject.AddComponent<LoadingPanel>();
        comp.Initialize(window);

        return comp;
    }

    protected override bool Init()
    {
        GameObjectInventory widgets = GetComponent<GameObjectInventory>();
        percentText = widgets.GetComponent<Text>((int)EWidget.PercentText);
        tipText = widgets.GetComponent<LocalizationText>((int)EWidget.TipText);
        curCountText = widgets.GetComponent<Text>((int)EWidget.CurCountText);
        maxCountText = widgets.GetComponent<Text>((int)EWidget.MaxCountText);
        finishObj = widgets.Get((int)EWidget.FinishLabel);
        timeText = widgets.GetComponent<Text>((int)EWidget.TimeText, false);
        guideInventory = widgets.GetComponent<GameObjectInventory>((int)EWidget.GuideInventory, false);
        titanGuideInventory = widgets.GetComponent<GameObjectInventory>((int)EWidget.TitanGuideInventory, false);

        GameObject helpButton = widgets.Get((int)EWidget.HelpBtn);
        UIEventListener.Get(helpButton).SetEvent(UIEventType.PointerClick, EventID.BattleSupportPanel_Opened);

        // The total shown is the count of remote players in the fight scene model when the panel
        // initialises; it is not refreshed later.
        maxCountText.text = NumericStringManager.instance.GetNumber(ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.Count);

		curTime = StaticDataManager.instance.GetGameConfig().LoadingCountDown;

        if (Chiji.Util.CtiUtility.IsTitanMode())
        {
            ShowTitanGuide();
        }
        else
        {
            ShowGuide();
        }

        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<float>(EventID.LoadProgressUpdate, OnLoadProgressUpdate);
        EventManager.instance.RegisterListener(EventID.LoadFinished, OnLoadFinished);
        EventManager.instance.RegisterListener(EventID.Battle_Start, OnBattleStarted);
        // Done-count updates come from the fight-scene proxy model's bubble event rather than from
        // EventManager; RemoveListener detaches the same handler.
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)PBFocus.FightScene].BubbleEventHandler += CompleteCountUpdate;
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<float>(EventID.LoadProgressUpdate, OnLoadProgressUpdate);
        EventManager.instance.RemoveListener(EventID.LoadFinished, OnLoadFinished);
        EventManager.instance.RemoveListener(EventID.Battle_Start, OnBattleStarted);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)PBFocus.FightScene].BubbleEventHandler -= CompleteCountUpdate;
    }

    private void OnLoadProgressUpdate(float percentage)
    {
        percentText.text = NumericStringManager.instance.GetPercentage(percentage);
    }

    private void OnLoadFinished()
    {
        finishObj.SetActive(true);
    }

    private void OnBattleStarted()
    {
        SetActive(false);
    }

    private void CompleteCountUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        int count = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().loadingEndPlayerCount;
        curCountText.text = NumericStringManager.instance.GetNumber(count);
    }

    private void InitTip()
    {
        int tipId = 0;
        ETipType tipType = ETipType.Solo;
        System.Collections.Generic.List<int> list;
        if (StaticDataManager.instance.TipTextMap.TryGetValue((int)tipType, out list))
        {
            // Random.Range with ints excludes the upper bound, so any list entry can be picked.
            // When there is no list for the solo type, the tip id stays 0.
            tipId = list[UnityEngine.Random.Range(0, list.Count)];
        }
        tipText.Id = tipId;
    }

    private void ShowGuide()
    {
        guideInventory.SetActiveSafely(true);
        titanGuideInventory.SetActiveSafely(false);

        int guideIndex = SettingManager.instance.GetInt(ESettingType.LoadingGuide);
        //double check
        guideIndex = (guideIndex + guideInventory.Count) % guideInventory.Count;
        // The wrap above maps a stored 5 with 3 pages to 2, and a stored -1 to 2, so exactly one
        // page is active; storing guideIndex + 1 makes the next load show the following page.
        for (int i = 0; i < guideInventory.Count; i++)
        {
            guideInventory.Get(i).SetActiveSafely(i == guideIndex);
        }
        //在末尾自加1，所以这里的设置是下一次的数据
        SettingManager.instance.SetInt(ESettingType.LoadingGuide, guideIndex + 1);
    }

    private void ShowTitanGuide()
    {
        guideInventory.SetActiveSafely(false);
        titanGuideInventory.SetActiveSafely(true);

        int guideIndex = SettingManager.instance.GetInt(ESettingType.LoadingTitanGuide);
        //double check
        guideIndex = (guideIndex + titanGuideInventory.Count) % titanGuideInventory.Count;
        // Same rotation as ShowGuide, kept under its own setting, so the titan and normal guides
        // advance independently.
        for (int i = 0; i < titanGuideInventory.Count; i++)
        {
            titanGuideInventory.Get(i).SetActiveSafely(i == guideIndex);
        }
        //在末尾自加1，所以这里的设置是下一次的数据
        SettingManager.instance.SetInt(ESettingType.LoadingTitanGuide, guideIndex + 1);
    }

    void Update()
    {
        // Counts down from the configured LoadingCountDown and shows whole seconds by truncation:
        // 59.7 displays as 59.
        curTime -= Time.deltaTime;
        timeText.text = NumericStringManager.instance.GetTime((int)curTime);
        
    }

}
