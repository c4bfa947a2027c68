/*
 * Shows the event screen: a quest list widget, a countdown of the daily time left, a return button
 * and a sign button. Init wires the widgets and click handlers and leaves the panel hidden.
 * RegisterListener hooks the close and daily-time events. Each time the panel becomes visible it
 * reloads the remaining time from DailyTimeSystem. Update then counts that time down locally each
 * frame, and rewrites the hour and time texts only when the whole-second value changes.
 */
using Chiji.Gameplay.UI;
using Chiji.cache.proxy_model;
using Chiji.Gameplay.Utilities;
using UnityEngine;
using UnityEngine.UI;

public class EventPanel : UIComponent
{
    public const string windowPath = "Exporter/UI/Lobby/Prefabs/EventPanel";

    /// <summary>
    /// Member values are the indices passed to GameObjectInventory, so their order must match the
    /// prefab's inventory entries.
    /// </summary>
    enum EWidget
    {
        ReturnBtn,
        QuestBtn,
        QuestRoot,
        Dialog,
        TimeText,
        HourText,
        SignBtn,
    }

    private GameObject signBtn;
    private GameObject questBtn;
    private EventQuestWidget questWidget;
    private Text hourText;
    private Text timeText;

    /// <summary>
    /// Seconds still to count down; Update lowers it by Time.deltaTime. lastSeconds keeps the last
    /// whole-second value written to the texts, so frames with no change skip the text update.
    /// </summary>
    private float leftSeconds;
    private int lastSeconds;

    /// <summary>
    /// Builds the window from windowPath, attaches an EventPanel to its GameObject and initializes
    /// it against that window before returning it.
    /// </summary>
    public static EventPanel CreateWindow()
    {
        UIWindow window = UIWindowManager.instance.CreateWindow(windowPath, false);
        EventPanel panel = window.gameObject.AddComponent<EventPanel>();
        panel.Initialize(window);
        return panel;
    }

    protected override bool Init()
    {
        GameObjectInventory gameObjectInventory = GetComponent<GameObjectInventory>();

        questBtn = gameObjectInventory.Get((int)EWidget.QuestBtn);
        signBtn = gameObjectInventory.Get((int)EWidget.SignBtn);

        GameObject returnBtn = gameObjectInventory.Get((int)EWidget.ReturnBtn);
        questWidget = gameObjectInventory.AddComponent<EventQuestWidget>((int)EWidget.QuestRoot);
        questWidget.Initialize(m_window);
        hourText = gameObjectInventory.GetComponent<Text>((int)EWidget.HourText);
        timeText = gameObjectInventory.GetComponent<Text>((int)EWidget.TimeText);

        // Starts hidden, so the first SetActive(true) counts as a transition and loads the time.
        SetActive(false);
        UIEventListener.Get(returnBtn).SetEvent(UIEventType.PointerClick, OnReturnBtnClicked);
        UIEventListener.Get(signBtn).SetEvent(UIEventType.PointerClick, OnSignBtnClicked);

        return base.Init();
    }

    protected override void RegisterListener()
    {
        // EventQuestCell broadcasts EventPanel_Closed when a quest's go-to action leaves this
        // screen; DailyTime_Updated reloads the countdown.
        EventManager.instance.RegisterListener(EventID.EventPanel_Closed, OnClosed);
        EventManager.instance.RegisterListener(EventID.DailyTime_Updated, OnDailyTimeUpdated);

        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener(EventID.EventPanel_Closed, OnClosed);
        EventManager.instance.RemoveListener(EventID.DailyTime_Updated, OnDailyTimeUpdated);

        base.RemoveListener();
    }

    private void OnDailyTimeUpdated()
    {
        UpdateTime();
    }

    /// <summary>
    /// Does the same as the return button: goes back through ReturnPanelContainer, then hides.
    /// </summary>
    private void OnClosed()
    {
        ReturnPanelContainer.GetInstance().Return();
        SetActive(false);
    }

    private void OnReturnBtnClicked(UIEvent e)
    {
        ReturnPanelContainer.GetInstance().Return();
        SetActive(false);
    }

    private void OnSignBtnClicked(UIEvent e)
    {
        SignPanel.TryCreateWindow(true);
    }
    
    /// <summary>
    /// Records the old visibility before the base call, so the refresh below runs only when the
    /// panel goes from hidden to shown. Calling SetActive(true) on a panel that is already visible
    /// neither reloads the time nor resets PanelType.
    /// </summary>
    public override void SetActive(bool isActive)
    {
        bool lastActiveState = IsActive;
        base.SetActive(isActive);

        if (isActive && !lastActiveState)
        {
            UpdateTime();
            PanelType = PanelType.EventPanel;
        }
    }

    private void UpdateTime()
    {
        leftSeconds = DailyTimeSystem.instance.LeftTime;
    }

    private void Update()
    {
        // The countdown stops once leftSeconds is zero or below, and the texts keep their last
        // values. A step past zero still writes zero, e.g. 0.3 minus 0.5 gives CeilToInt(-0.2) =
        // 0.
        if (leftSeconds > 0)
        {
            leftSeconds -= Time.deltaTime;

            // Rounding up shows 1 for anything in (0, 1], so the display reaches 0 only after the
            // time has run out.
            int totalSeconds = Mathf.CeilToInt(leftSeconds);

            if (totalSeconds != lastSeconds)
            {
                lastSeconds = totalSeconds;

                // Splits the total into whole hours and the seconds left within the hour, e.g.
                // 3726 s gives hour 1 and passes 126 s to GetTime.
                int hour = totalSeconds / 3600;
                totalSeconds = totalSeconds % 3600;

                hourText.text = NumericStringManager.instance.GetNumber(hour);
                timeText.text = NumericStringManager.instance.GetTime(totalSeconds);
            }
        }
    }
}
