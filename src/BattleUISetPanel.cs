/*
 * Lets the player move and resize the on-screen battle controls. Each SetableWidget is bound to a
 * stored SettingWidget and can be dragged; pressing one makes it the selection whose scale the
 * CtrlWidget slider edits. Child widgets reach the panel only through EventManager broadcasts, and
 * the panel keeps selectedWidget and the slider in step. Save copies each widget's transform into
 * its setting and broadcasts ApplyChange, while Revoke and Reset ask each setting to roll back and
 * then lay the transforms out again. Quit checks for unsaved changes and asks before discarding
 * them.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Gameplay;

public class BattleUISetPanel : UIComponent
{
    public const string windowPath = "Exporter/UI/Lobby/Prefabs/BattlePanelSetPanel";
    /// <summary>
    /// Filled in Init in inventory child order, so slot i belongs to the i-th child under the
    /// widget root.
    /// </summary>
    private SetableWidget[] widgets;
    private CtrlWidget ctrlWidget;
    /// <summary>
    /// The widget pressed most recently; it stays null until the first press, and every slider path
    /// checks for that.
    /// </summary>
    private SetableWidget selectedWidget;

    /// <summary>
    /// Builds the window from windowPath and attaches this controller to its GameObject;
    /// ModifySetPanel caches the result and calls this only while its cached panel is null.
    /// </summary>
    public static BattleUISetPanel CreateWindow()
    {
        UIWindow window = UIWindowManager.instance.CreateWindow(windowPath);
        BattleUISetPanel controller = window.gameObject.AddComponent<BattleUISetPanel>();
        controller.Initialize(window);
        return controller;
    }

    /// <summary>
    /// Child indices in this object's GameObjectInventory.
    /// </summary>
    private enum EWidget
    {
        SetableWidgetRoot,
        CtrlWidget,
    }

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        ctrlWidget = inventory.AddComponent<CtrlWidget>((int)EWidget.CtrlWidget);
        ctrlWidget.Initialize(m_window);

        GameObjectInventory widgetInventory = inventory.GetComponent<GameObjectInventory>((int)EWidget.SetableWidgetRoot, false);
        widgets = new SetableWidget[widgetInventory.Count];
        for (int i = 0; i < widgetInventory.Count; i++)
        {
            SetableWidget widget = widgetInventory.AddComponent<SetableWidget>(i);
            widget.Initialize(m_window);
            widgets[i] = widget;
        }

        // Slot order must match the prefab's child order: slot k gets the type listed here, and
        // Set loads that type's stored layout. The array length comes from the prefab, but these
        // lines index 0 through 22, so the root needs at least 23 children.
        widgets[0].Set(EBattleUISetWidgetType.LensBtn);
        widgets[1].Set(EBattleUISetWidgetType.GrenadeBtn);
        widgets[2].Set(EBattleUISetWidgetType.JumpBtn);
        widgets[3].Set(EBattleUISetWidgetType.ReloadBtn);
        widgets[4].Set(EBattleUISetWidgetType.SkillBtn);
        widgets[5].Set(EBattleUISetWidgetType.ShootJoy);
        widgets[6].Set(EBattleUISetWidgetType.SquatBtn);
        widgets[7].Set(EBattleUISetWidgetType.GrovelBtn);
        widgets[8].Set(EBattleUISetWidgetType.ShootBtn);
        widgets[9].Set(EBattleUISetWidgetType.WeaponRoot);
        widgets[10].Set(EBattleUISetWidgetType.CancelBtn);
        widgets[11].Set(EBattleUISetWidgetType.RunToggle);
        widgets[12].Set(EBattleUISetWidgetType.AidBtn);
        widgets[13].Set(EBattleUISetWidgetType.PackBtn);
        widgets[14].Set(EBattleUISetWidgetType.PickRoot);
        widgets[15].Set(EBattleUISetWidgetType.DoorBtn);
        widgets[16].Set(EBattleUISetWidgetType.SupplyRoot);
        widgets[17].Set(EBattleUISetWidgetType.DriveBtn);
        widgets[18].Set(EBattleUISetWidgetType.GetOnBtn);
        widgets[19].Set(EBattleUISetWidgetType.HpWidget);
        widgets[20].Set(EBattleUISetWidgetType.KillInfoRoot);
        widgets[21].Set(EBattleUISetWidgetType.EyeBtn);
        widgets[22].Set(EBattleUISetWidgetType.EquipList);

        return base.Init();
    }

    protected override void RegisterListener()
    {
        // Each registration has a matching removal in RemoveListener; keep the two lists
        // identical, or a handler stays subscribed after the panel stops listening.
        EventManager.instance.RegisterListener<SetableWidget>(EventID.BattleUISetPanel_SetableWidget_Down, OnSetableWidgetDown);

        EventManager.instance.RegisterListener(EventID.BattleUISetPanel_QuitBtn_Clicked, OnQuitBtnClicked);
        EventManager.instance.RegisterListener(EventID.BattleUISetPanel_ResetBtn_Clicked, OnResetBtnClicked);
        EventManager.instance.RegisterListener(EventID.BattleUISetPanel_SaveBtn_Clicked, OnSaveBtnClicked);

        EventManager.instance.RegisterListener<float>(EventID.BattleUISetPanel_ScaleSlider_ValueChanged, OnScaleSliderValueChanged);

        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<SetableWidget>(EventID.BattleUISetPanel_SetableWidget_Down, OnSetableWidgetDown);

        EventManager.instance.RemoveListener(EventID.BattleUISetPanel_QuitBtn_Clicked, OnQuitBtnClicked);
        EventManager.instance.RemoveListener(EventID.BattleUISetPanel_ResetBtn_Clicked, OnResetBtnClicked);
        EventManager.instance.RemoveListener(EventID.BattleUISetPanel_SaveBtn_Clicked, OnSaveBtnClicked);

        EventManager.instance.RemoveListener<float>(EventID.BattleUISetPanel_ScaleSlider_ValueChanged, OnScaleSliderValueChanged);

        base.RemoveListener();
    }

    private void OnSetableWidgetDown(SetableWidget widget)
    {
        // Only one widget shows full alpha at a time, so the previous selection drops back to its
        // default alpha.
        if (selectedWidget != null)
        {
            selectedWidget.Highlight = false;
        }

        selectedWidget = widget;
        selectedWidget.Highlight = true;

        // selectedWidget is switched before the slider moves. If the slider's change callback
        // routes back to OnScaleSliderValueChanged, the echoed value lands on the new widget,
        // which already holds that scale.
        ctrlWidget.SliderValue = widget.Scale;
    }

    private void OnQuitBtnClicked(UIEvent e)
    {
        // Any widget whose setting reports IsDirty counts as unsaved, and the scan stops at the
        // first one.
        bool isDirty = false;
        for (int i = 0; i < widgets.Length; i++)
        {
            if (widgets[i].IsDirty)
            {
                isDirty = true;
                break;
            }
        }

        if (isDirty)
        {
            // Yes discards the edits and closes through OnYesBtnClicked; No has no callback, so
            // the panel stays open with its edits intact.
            MessageBox.Show(19059, 19280, EMsgBtnType.Yes, OnYesBtnClicked, EMsgBtnType.No, null);
        }
        else
        {
            SetActive(false);
        }
    }

    private void OnYesBtnClicked()
    {
        RevokeValue();
        SetActive(false);
    }

    private void OnNoBtnClicked()
    {
        RevokeValue();
    }

    private void OnResetBtnClicked(UIEvent e)
    {
        ResetValue();
    }

    private void OnSaveBtnClicked(UIEvent e)
    {
        SaveValue();
    }

    private void OnScaleSliderValueChanged(float value)
    {
        // Slider movement with nothing selected is ignored.
        if (selectedWidget != null)
        {
            selectedWidget.Scale = value;
        }
    }

    private void SaveValue()
    {
        // Each widget commits its own transform before ApplyChange is broadcast, so listeners read
        // values that are already saved.
        for (int i = 0; i < widgets.Length; i++)
        {
            widgets[i].SaveWidget();
        }

        EventManager.instance.BroadCast(EventID.BattleUISetPanel_ApplyChange);

        MessageBox.Show(19059, 19291, EMsgBtnType.Confirm, null);
    }

    private void RevokeValue()
    {
        for (int i = 0; i < widgets.Length; i++)
        {
            widgets[i].RevokeWidget();
        }

        // Once the settings roll back, the slider is resynced to the selected widget's restored
        // scale.
        if (selectedWidget != null)
        {
            ctrlWidget.SliderValue = selectedWidget.Scale;
        }
    }

    private void ResetValue()
    {
        for (int i = 0; i < widgets.Length; i++)
        {
            widgets[i].ResetWidget();
        }

        if (selectedWidget != null)
        {
            ctrlWidget.SliderValue = selectedWidget.Scale;
        }
    }

    /// <summary>
    /// A draggable control whose position and scale are mirrored into the SettingWidget chosen by
    /// Set. Set must run before Scale, IsDirty or the save, revoke and reset methods, because all
    /// of them dereference settingWidget.
    /// </summary>
    private class SetableWidget : UIComponent
    {
        private SettingWidget settingWidget;

        public float Scale
        {
            get { return settingWidget.Scale; }
            set
            {
                // Z stays 1, so only the 2D footprint changes. The stored value is then read back
                // from localScale.x so the setting and the transform agree; for example, 1.2 gives
                // localScale (1.2, 1.2, 1).
                settingWidget.Scale = value;

                transform.localScale = new Vector3(settingWidget.Scale, settingWidget.Scale, 1);
                settingWidget.Scale = transform.localScale.x;
            }
        }

        private CanvasGroup canvasGroup;
        public bool Highlight
        {
            // False restores the alpha captured in Init instead of assuming a fixed value.
            set { canvasGroup.alpha = value ? 1 : defaultAlpha; }
        }

        public bool IsDirty
        {
            get { return settingWidget.IsDirty; }
        }

        /// <summary>
        /// The prefab's layout position, used by revoke and reset whenever the setting has no
        /// applied layout.
        /// </summary>
        private Vector3 cachedPos;

        protected override bool Init()
        {
            cachedPos = transform.localPosition;

            canvasGroup = GetComponent<CanvasGroup>();
            // Captured before Highlight = false runs, so the unhighlighted look is the prefab's
            // own alpha.
            defaultAlpha = canvasGroup.alpha;
            UIDragEventListener.Get(gameObject).SetEvent(UIEventType.Drag, OnDrag);
            UIDragEventListener.Get(gameObject).SetEvent(UIEventType.PointerDown, OnDown);

            Highlight = false;

            return base.Init();
        }

        private float defaultAlpha = 1;
        private Vector2 downPos;

        private void OnDown(UIEvent e)
        {
            // The press point in the widget's local rect space; OnDrag measures movement against
            // it.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, e.m_eventData.position, UIWindowManager.instance.m_uiCamera, out downPos);

            EventManager.instance.BroadCast(EventID.BattleUISetPanel_SetableWidget_Down, this);
        }

        private void OnDrag(UIEvent e)
        {
            Vector2 pos;

            // Drag events whose point cannot be mapped into the rect are skipped.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, e.m_eventData.position, UIWindowManager.instance.m_uiCamera, out pos))
            {
                var delta = pos - downPos;

                // Each event adds the offset between the pointer's current local point and the
                // press point; for example, a press at (10, 5) with the pointer now at (14, 2)
                // moves the widget by (4, -3).
                transform.localPosition += new Vector3(delta.x, delta.y);

                // Position is written into the setting on every drag step, and IsDirty can see it;
                // SaveWidget still copies the transform again.
                settingWidget.Position = transform.localPosition;
            }
        }

        public void Set(EBattleUISetWidgetType widgetType)
        {
            // A widget type with value n reads the setting ESettingType n + 22.
            settingWidget = SettingManager.instance.GetElement((ESettingType)(22 + (int)widgetType)) as SettingWidget;

            // Without an applied layout, the prefab's position and scale stay untouched.
            if (settingWidget.Apply)
            {
                transform.localPosition = settingWidget.Position;
                transform.localScale = new Vector3(settingWidget.Scale, settingWidget.Scale, 1);
            }
        }

        public void RevokeWidget()
        {
            settingWidget.RevokeValue();
            // Position falls back to cachedPos when the restored setting has no applied layout,
            // while scale always comes from the setting.
            transform.localPosition = settingWidget.Apply ? settingWidget.Position : cachedPos;
            transform.localScale = new Vector3(settingWidget.Scale, settingWidget.Scale, 1);
        }

        public void SaveWidget()
        {
            settingWidget.Position = transform.localPosition;
            settingWidget.Scale = transform.localScale.x;
            // Setting Apply makes later Set, revoke and reset calls use the stored position
            // instead of cachedPos.
            settingWidget.Apply = true;

            settingWidget.SaveValue();
        }

        public void ResetWidget()
        {
            settingWidget.ResetValue();
            transform.localPosition = settingWidget.Apply ? settingWidget.Position : cachedPos;
            transform.localScale = new Vector3(settingWidget.Scale, settingWidget.Scale, 1);
        }
    }

    /// <summary>
    /// A draggable tool box holding the scale slider and the quit, reset and save buttons; it turns
    /// their input into EventManager broadcasts that the outer panel handles.
    /// </summary>
    private class CtrlWidget : UIComponent
    {
        private Slider scaleSlider;

        private enum EWidget
        {
            ScaleSlider,
            QuitBtn,
            ResetBtn,
            SaveBtn,
        }

        public float SliderValue
        {
            // Assigning a different value fires the slider's onValueChanged, which rebroadcasts it
            // as a scale change.
            set { scaleSlider.value = value; }
        }

        protected override bool Init()
        {
            GameObjectInventory inventory = GetComponent<GameObjectInventory>();

            scaleSlider = inventory.GetComponent<Slider>((int)EWidget.ScaleSlider, false);
            scaleSlider.onValueChanged.AddListener(OnScaleSliderValueChanged);

            var quitBtn = inventory.Get((int)EWidget.QuitBtn);
            var resetBtn = inventory.Get((int)EWidget.ResetBtn);
            var saveBtn = inventory.Get((int)EWidget.SaveBtn);

            // Clicks are mapped straight to event ids, so the buttons need no handlers here.
            UIEventListener.Get(quitBtn).SetEvent(UIEventType.PointerClick, EventID.BattleUISetPanel_QuitBtn_Clicked);
            UIEventListener.Get(resetBtn).SetEvent(UIEventType.PointerClick, EventID.BattleUISetPanel_ResetBtn_Clicked);
            UIEventListener.Get(saveBtn).SetEvent(UIEventType.PointerClick, EventID.BattleUISetPanel_SaveBtn_Clicked);

            UIDragEventListener.Get(gameObject).SetEvent(UIEventType.Drag, OnDrag);
            UIDragEventListener.Get(gameObject).SetEvent(UIEventType.PointerDown, OnDown);

            return base.Init();
        }

        private void OnScaleSliderValueChanged(float value)
        {
            EventManager.instance.BroadCast<float>(EventID.BattleUISetPanel_ScaleSlider_ValueChanged, value);
        }

        private Vector2 downPos;

        private void OnDown(UIEvent e)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, e.m_eventData.position, UIWindowManager.instance.m_uiCamera, out downPos);

            EventManager.instance.BroadCast<CtrlWidget>(EventID.BattleUISetPanel_SetableWidget_Down, this);
        }

        private void OnDrag(UIEvent e)
        {
            Vector2 pos;

            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, e.m_eventData.position, UIWindowManager.instance.m_uiCamera, out pos))
            {
                var delta = pos - downPos;

                // Moves only the tool box; unlike SetableWidget, nothing is stored.
                transform.localPosition += new Vector3(delta.x, delta.y);
            }
        }
    }
}
