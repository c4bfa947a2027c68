/*
 * Builds and runs the settings window in either the lobby or the battle UI. CreateWindow records
 * the context in a static field, loads the matching prefab and attaches this component. Init then
 * attaches the language/quality, sensitivity, volume and control sub-panels to inventory slots and
 * wires the reset and return buttons. Opening and closing are driven only by the
 * SettingPanel_Opened and SettingPanel_Closed events, so the return button broadcasts Closed
 * instead of hiding the panel itself. Closing saves the sensitivity, system and volume sub-panels,
 * and the confirmed reset resets those same three.
 */
using Chiji;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;
using UnityEngine.UI;

public class SettingPanel : UIComponent
{
    #region ---------- 私有类型 ----------

    /// <summary>
    /// Selects which prefab path CreateWindow loads, and whether open and close also touch the
    /// lobby's panel navigation.
    /// </summary>
    public enum EType
    {
        Lobby,
        Battle,
    }

    /// <summary>
    /// Each value is cast to an int slot index in the GameObjectInventory, so the member order must
    /// match the slot order in the prefab.
    /// </summary>
    private enum EWidget
    {
        ReturnBtn,
        LanguageRoot,
        SensibilityRoot,
        ResetBtn,
        VolumeRoot,
        ModifyRoot
    }
    #endregion

    #region ---------- 私有常量 ----------

    /// <summary>
    /// Prefab paths passed to the window manager; the lobby and battle paths differ in folder
    /// naming (Prefabs versus Prefab).
    /// </summary>
    private const string   LobbyWindowPath = "Exporter/UI/Lobby/Prefabs/SettingPanel";
    private const string BattleWindowPath = "Exporter/UI/Battle/Prefab/SettingPanel";

    #endregion

    #region ---------- 私有变量 ----------

    private SyetemSetPanel systemPanel;
    private SensibilitySetPanel sensibilityPanel;
    private VolumeSetPanel volumePanel;
    private ModifySetPanel modifyPanel;

    /// <summary>
    /// Static, so it is shared by every instance; the last CreateWindow call decides the lobby or
    /// battle behaviour of OnPanelOpened and OnPanelClosed for all of them.
    /// </summary>
    static EType settingPanelType;
    #endregion

    #region ---------- 公有方法 ----------

    /// <summary>
    /// Any value other than Lobby or Battle leaves windowPath as an empty string before it is
    /// passed to the window manager.
    /// </summary>
    public static SettingPanel CreateWindow(EType type)
    {
        settingPanelType = type;

        var windowPath = string.Empty;
        switch (type)
        {
            case EType.Lobby:
                windowPath = LobbyWindowPath;
                break;
            case EType.Battle:
                windowPath = BattleWindowPath;
                break;
        }
        var window = Singleton<UIWindowManager>.instance.CreateWindow(windowPath, false);

        var panel = window.gameObject.AddComponent<SettingPanel>();
        panel.Initialize(window);
        return panel;
    }

    #endregion

    #region ---------- 保护方法 ----------

    /// <summary>
    /// Each sub-panel is created on its inventory slot and initialised only when AddComponent
    /// returned non-null, which is why every later save and reset call checks for null.
    /// </summary>
    protected override bool Init()
    {
        var widget = GetComponent<GameObjectInventory>();

        systemPanel = widget.AddComponent<SyetemSetPanel>((int)EWidget.LanguageRoot);
        if (systemPanel != null)
        {
            systemPanel.Initialize(m_window);
        }
        sensibilityPanel = widget.AddComponent<SensibilitySetPanel>((int)EWidget.SensibilityRoot);
        if (sensibilityPanel != null)
        {
            sensibilityPanel.Initialize(m_window);
        }

        // 音量设置
        volumePanel = widget.AddComponent<VolumeSetPanel>((int)EWidget.VolumeRoot);
        if (volumePanel != null)
        {
            volumePanel.Initialize(m_window);
            // The volume sub-panel is initialised but starts hidden, and nothing in this class
            // shows it again.
            volumePanel.gameObject.SetActiveSafely(false);
        }

        // 操作设置
        modifyPanel = widget.AddComponent<ModifySetPanel>((int)EWidget.ModifyRoot);
        if (modifyPanel != null)
        {
            modifyPanel.Initialize(m_window);
        }

        // 重置按钮
        var resetBtn = widget.Get((int)EWidget.ResetBtn);
        UIEventListener.Get(resetBtn).SetEvent(UIEventType.PointerClick, OnResetBtnClicked);

        // 关闭按钮
        var returnBtn = widget.Get((int)EWidget.ReturnBtn);
        UIEventListener.Get(returnBtn).SetEvent(UIEventType.PointerClick, OnReturnBtnClicked);

        // The panel starts hidden and only becomes visible when the SettingPanel_Opened event
        // arrives.
        SetActive(false);

        return base.Init();
    }

    /// <summary>
    /// Closing goes through the broadcast rather than a direct call, so OnPanelClosed and any other
    /// Closed listeners all run the same path.
    /// </summary>
    private void OnReturnBtnClicked(UIEvent e)
    {
        EventManager.instance.BroadCast(EventID.SettingPanel_Closed);
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener(EventID.SettingPanel_Opened, OnPanelOpened);
        EventManager.instance.RegisterListener(EventID.SettingPanel_Closed, OnPanelClosed);
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener(EventID.SettingPanel_Opened, OnPanelOpened);
        EventManager.instance.RemoveListener(EventID.SettingPanel_Closed, OnPanelClosed);
    }
    #endregion

    #region ---------- 私有方法 ----------
    /// <summary>
    /// The activeSelf check means a repeated Opened event while the panel is already visible does
    /// not set PanelType again in the lobby.
    /// </summary>
    private void OnPanelOpened()
    {
        if (!gameObject.activeSelf)
        {
            if (settingPanelType == EType.Lobby)
            {
                PanelType = PanelType.SettingPanel;
            }
        }
        SetActive(true);
    }
    /// <summary>
    /// The lobby's ReturnPanelContainer.Return runs only when the panel was actually visible, so a
    /// duplicate Closed event does not step back twice; saving still happens on every Closed event.
    /// </summary>
    private void OnPanelClosed()
    {
        if (gameObject.activeSelf)
        {
            if (settingPanelType == EType.Lobby)
            {
                ReturnPanelContainer.GetInstance().Return();
            }
        }
        SaveValue();
        SetActive(false);
    }
    //重置按钮事件

    private void OnResetBtnClicked(UIEvent e)
    {
        // The reset runs only through the message box's confirm callback; choosing cancel leaves
        // every value unchanged.
        MessageBox.Show(19059, 18013, EMsgBtnType.Confirm, OnMsgBoxConfirmBtnClicked, EMsgBtnType.Cancel);
    }
    private void OnMsgBoxConfirmBtnClicked()
    {
        ResetValue();
    }

    /// <summary>
    /// Called on every close; each present sub-panel writes its own values.
    /// </summary>
    private void SaveValue()
    {
        if (sensibilityPanel != null)
        {
            sensibilityPanel.SaveValue();
        }
        if (systemPanel != null)
        {
            systemPanel.SaveValue();
        }
        if (volumePanel != null)
        {
            volumePanel.SaveValue();
        }
    }

    private void ResetValue()
    {
        if (sensibilityPanel != null)
        {
            sensibilityPanel.ResetValue();
        }
        if (systemPanel != null)
        {
            systemPanel.ResetValue();
        }
        if (volumePanel != null)
        {
            volumePanel.ResetValue();
        }
    }

    #endregion

}
