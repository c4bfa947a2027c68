/*
 * Drives a battle tutorial overlay by showing and hiding indexed widgets in response to guide
 * events broadcast through EventManager. CreateWindow builds the window and attaches this
 * component, and Init wires up three nested text boxes and a result-style panel. Arrow and circle
 * events pick a single child by index, while mask and touch events treat the int as a bit mask
 * over children. Clicking the first-guide root, clicking a text box, or a text box's five-second
 * timer each broadcast GuideToNext, so whoever listens for that event advances the sequence and
 * sends the next guide events back here. GuideReset hides the first-guide root, arrows, circles,
 * touch children and every text box.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay;
using Chiji.Gameplay.Utilities;
using Chiji.Gameplay.UI;

/// <summary>
/// 新手引导窗口
/// </summary>
public class FirstGuidePanel : UIComponent
{
    /// <summary>
    /// 窗口路径
    /// </summary>
    public const string windowPath = "Exporter/UI/Battle/Prefab/BattleGuidePanel";

    /// <summary>
    /// Values are indices into the GameObjectInventory on this object, so their order must match
    /// the entries set up in the prefab; reordering them shifts every lookup in Init.
    /// </summary>
    private enum EWidget
    {
        FirstGuide,
        TextBox,
        ArrowInventory,
        CircleInventory,
        TextBox2,
        MaskInventory,
        LastGuide,
        ReturnBtn,
        DirRoot,
        TouchInventory,
        TextBox3
    }

    private GameObject firstGuideRoot;
    private DummySettlementPanel lastGuide;

    private GameObjectInventory arrowInventory;
    private GameObjectInventory circleInventory;
    private GameObjectInventory maskInventory;
    private GameObjectInventory touchInventory;
    private Transform dirTrans;

    /// <summary>
    /// Builds the window from windowPath, adds this component to its GameObject at runtime and
    /// initializes it with that window.
    /// </summary>
    public static FirstGuidePanel CreateWindow()
    {
        var window = UIWindowManager.instance.CreateWindow(windowPath, false);
        var panel = window.gameObject.AddComponent<FirstGuidePanel>();
        panel.Initialize(window);
        return panel;
    }

    protected override bool Init()
    {
        var widgetInventory = GetComponent<GameObjectInventory>();
        firstGuideRoot = widgetInventory.Get((int)EWidget.FirstGuide);
        // Result-style panel that OnGuideByPanel shows for any non-zero id; it shares this panel's
        // window.
        lastGuide = widgetInventory.AddComponent<DummySettlementPanel>((int)EWidget.LastGuide);
        lastGuide.Initialize(m_window);

        //First Guide For Publish
        UIEventListener.Get(firstGuideRoot).SetEvent(UIEventType.PointerClick, OnFirstGuideRootClicked);
        //First Guide Text 1
        var textBox = widgetInventory.AddComponent<GuideTextBox>((int)EWidget.TextBox);
        // The second argument is the position id that each box compares against the posId of
        // GuideByTextBox events, so boxes 0, 1 and 2 each react only to their own position.
        textBox.Initialize(m_window, 0);
        //First Guide Text 2
        var textBox2 = widgetInventory.AddComponent<GuideTextBox>((int)EWidget.TextBox2);
        textBox2.Initialize(m_window, 1);
        //First Guide Text 3
        var textBox3 = widgetInventory.AddComponent<GuideTextBox>((int)EWidget.TextBox3);
        textBox3.Initialize(m_window, 2);
        //Wasd Dir
        dirTrans = widgetInventory.Get((int)EWidget.DirRoot).transform;
        // The entry order of these child inventories defines the index or bit that the arrow,
        // circle, mask and touch handlers use.
        arrowInventory = widgetInventory.GetComponent<GameObjectInventory>((int)EWidget.ArrowInventory, false);
        circleInventory = widgetInventory.GetComponent<GameObjectInventory>((int)EWidget.CircleInventory, false);
        maskInventory = widgetInventory.GetComponent<GameObjectInventory>((int)EWidget.MaskInventory, false);
        touchInventory = widgetInventory.GetComponent<GameObjectInventory>((int)EWidget.TouchInventory, false);
        //Last Guide
        var returnBtn = widgetInventory.Get((int)EWidget.ReturnBtn);
        UIEventListener.Get(returnBtn).SetEvent(UIEventType.PointerClick, OnReturnBtnClicked);
        

        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<int>(EventID.GuideByPanel, OnGuideByPanel);
        EventManager.instance.RegisterListener<int>(EventID.GuideByArrow, OnGuideByArrow);
        EventManager.instance.RegisterListener<int>(EventID.GuideByCircle, OnGuideByCircle);
        EventManager.instance.RegisterListener<int>(EventID.GuideByMask, OnGuideByMask);
        EventManager.instance.RegisterListener<int>(EventID.GuideByArea, OnGuideByHand);
        EventManager.instance.RegisterListener<GameObject>(EventID.GuideByDir, OnGuideByDir);
        EventManager.instance.RegisterListener(EventID.GuideReset, OnGuideReset);
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<int>(EventID.GuideByPanel, OnGuideByPanel);
        EventManager.instance.RemoveListener<int>(EventID.GuideByArrow, OnGuideByArrow);
        EventManager.instance.RemoveListener<int>(EventID.GuideByCircle, OnGuideByCircle);
        EventManager.instance.RemoveListener<int>(EventID.GuideByMask, OnGuideByMask);
        EventManager.instance.RemoveListener<int>(EventID.GuideByArea, OnGuideByHand);
        EventManager.instance.RemoveListener<GameObject>(EventID.GuideByDir, OnGuideByDir);
        EventManager.instance.RemoveListener(EventID.GuideReset, OnGuideReset);
    }

    #region Last Guide
    private void OnReturnBtnClicked(UIEvent obj)
    {
        // Shows a confirm/cancel box; only the confirm button leads to OnConfirm, and cancel
        // simply closes it.
        MessageBox.Show(19059, 80075, EMsgBtnType.Confirm, OnConfirm, EMsgBtnType.Cancel);
    }

    private void OnConfirm()
    {
        // GuideReturn is broadcast before the state change to the lobby.
        EventManager.instance.BroadCast(EventID.GuideReturn);
        GameManager.instance.stateMachine.ChangeState(EStateType.LobbyState);
    }
    #endregion

    #region Guide With Touch
    private void OnGuideByDir(GameObject go)
    {
    }

    /// <summary>
    /// Bit i of mask turns touch child i on and a clear bit turns it off; e.g. mask 5 (binary 101)
    /// shows children 0 and 2 and hides all others.
    /// </summary>
    private void OnGuideByHand(int mask)
    {
        for (var i = 0; i < touchInventory.Count; i++)
        {
            touchInventory.Get(i).SetActiveSafely((mask & (1 << i)) > 0);
        }
    }
    #endregion

    #region Guide With Widget
    /// <summary>
    /// Shows only the arrow whose index equals arrowId; an id outside 0..Count-1, such as -1, hides
    /// all of them.
    /// </summary>
    private void OnGuideByArrow(int arrowId)
    { 
        for (var i = 0; i < arrowInventory.Count; i++)
        {
            arrowInventory.Get(i).SetActiveSafely(i == arrowId);
        }
    }

    private void OnGuideByCircle(int circleId)
    {
        for (var i = 0; i < circleInventory.Count; i++)
        {
            circleInventory.Get(i).SetActiveSafely(i == circleId);
        }
    }

    /// <summary>
    /// Inverted compared with OnGuideByHand: a set bit hides mask child i and a clear bit shows it,
    /// so mask 0 shows every mask child and mask 2 hides only child 1.
    /// </summary>
    private void OnGuideByMask(int mask)
    {
        for (var i = 0; i < maskInventory.Count; i++)
        {
            maskInventory.Get(i).SetActiveSafely((mask & (1 << i)) == 0);
        }
    }
    #endregion

    #region PanelF
    /// <summary>
    /// Mask children and lastGuide are left as they are here, so they keep whatever state the last
    /// mask or panel event gave them.
    /// </summary>
    private void OnGuideReset()
    {
        firstGuideRoot.SetActiveSafely(false);
        for (var i = 0; i < arrowInventory.Count; i++)
        {
            arrowInventory.Get(i).SetActiveSafely(false);
        }
        for (var i = 0; i < circleInventory.Count; i++)
        {
            circleInventory.Get(i).SetActiveSafely(false);
        }
        for(var i = 0; i < touchInventory.Count; i++)
        {
            touchInventory.Get(i).SetActiveSafely(false);
        }
    }

    /// <summary>
    /// Id 0 shows the first-guide root; every other id shows the dummy settlement panel instead.
    /// </summary>
    private void OnGuideByPanel(int panelId)
    {
        if (panelId == 0)
        {
            firstGuideRoot.SetActiveSafely(true);
        }
        else
        {
            lastGuide.SetActive(true);
        }
    }

    private void OnFirstGuideRootClicked(UIEvent e)
    {
        EventManager.instance.BroadCast(EventID.GuideToNext);
    }
    #endregion

    /// <summary>
    /// Guide text bubble; several instances listen to the same events and filter them by their
    /// position id.
    /// </summary>
    class GuideTextBox : UIComponent
    {
        private enum EWidget
        {
            Root,
            Text,
            ClickRoot
        }

        private const float interval = 5f;

        private GameObject rootObj;
        private Image rootImage;
        private LocalizationText text;
        private GameObject clickRoot;

        private int pos;
        private float curTime;
        private bool isStart;

        /// <summary>
        /// Sets the position id this box answers to, then runs the standard Initialize with the
        /// window.
        /// </summary>
        public void Initialize(UIWindow window, int posId)
        {
            pos = posId;
            Initialize(window);
        }

        protected override bool Init()
        {
            var widgetInventory = GetComponent<GameObjectInventory>();
            rootObj = widgetInventory.Get((int)EWidget.Root);
            rootImage = rootObj.GetComponent<Image>();
            text = widgetInventory.GetComponent<LocalizationText>((int)EWidget.Text, false);
            text.Initialize(m_window);
            clickRoot = widgetInventory.Get((int)EWidget.ClickRoot);

            UIEventListener.Get(rootObj).SetEvent(UIEventType.PointerClick, OnRootClicked);

            return base.Init();
        }

        protected override void RegisterListener()
        {
            EventManager.instance.RegisterListener<int, int, bool>(EventID.GuideByTextBox, OnGuideByTextBox);
            EventManager.instance.RegisterListener(EventID.GuideReset, OnGuideReset);
        }

        protected override void RemoveListener()
        {
            EventManager.instance.RemoveListener<int, int, bool>(EventID.GuideByTextBox, OnGuideByTextBox);
            EventManager.instance.RemoveListener(EventID.GuideReset, OnGuideReset);
        }

        private void OnGuideReset()
        {
            //重置时
            SetActive(false);
            isStart = false;
        }

        /// <summary>
        /// Events for another position are ignored. With touchClose true, the background image
        /// becomes visible and clickable, the next-step button appears and the five-second timer
        /// starts; with false, only the text is shown and the box waits for GuideToNext from
        /// elsewhere. curTime is reset in both cases, so a re-shown box always gets a full
        /// interval.
        /// </summary>
        private void OnGuideByTextBox(int textId, int posId, bool touchClose)
        {
            if (posId != pos)
            {
                return;
            }

            SetActive(true);
            text.Id = textId;
            rootImage.raycastTarget = touchClose;
            rootImage.enabled = touchClose;

            //显示下一步引导按钮
            clickRoot.SetActive(touchClose);
            //是否启动计时器
            isStart = touchClose;
            curTime = 0;
        }

        private void OnRootClicked(UIEvent e)
        {
            EventManager.instance.BroadCast(EventID.GuideToNext);
        }

        /// <summary>
        /// Accumulates frame time while the timer runs; on the first frame the total exceeds
        /// interval (5 s), it clears isStart and broadcasts GuideToNext once, the same event a
        /// click sends.
        /// </summary>
        private void Update()
        {
            if (isStart)
            {
                curTime += Time.deltaTime;
                if (curTime > interval)
                {
                    isStart = false;
                    curTime = 0;
                    EventManager.instance.BroadCast(EventID.GuideToNext);
                }
            }
        }

    }

    /// <summary>
    /// Result-style panel filled with the player's nation flag and nickname; its own return button
    /// goes straight to the lobby, without the confirmation box or the GuideReturn broadcast used
    /// by the outer panel.
    /// </summary>
    class DummySettlementPanel : UIComponent
    {
        private enum EWidget
        {
            FlagImage,
            NameText,
            ReturnBtn
        }

        private Image flagImage;
        private Text nameText;

        protected override bool Init()
        {
            var widgetInventory = GetComponent<GameObjectInventory>();

            flagImage = widgetInventory.GetComponent<Image>((int)EWidget.FlagImage, false);
            nameText = widgetInventory.GetComponent<Text>((int)EWidget.NameText, false);

            // Flag and name are read once at Init from the player proxy model, so later changes to
            // that model are not shown.
            flagImage.sprite = UISpriteUtility.GetNationSprite(ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().nation);
            nameText.text = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().nickname;

            var returnBtn = widgetInventory.Get((int)EWidget.ReturnBtn);
            UIEventListener.Get(returnBtn).SetEvent(UIEventType.PointerClick, OnReturnBtnClicked);

            return base.Init();
        }

        private void OnReturnBtnClicked(UIEvent obj)
        {
            GameManager.instance.stateMachine.ChangeState(EStateType.LobbyState);
        }

    }
}
