/*
 * Lets the player pick the text language before creating a character. The panel is built hidden
 * and is shown only when the LanguageChooseOpen event is broadcast. On confirm it saves the chosen
 * language, hides itself, creates the character-creation window and broadcasts
 * CreateCharaPanel_Opened.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;

/// <summary>
/// 创建角色前选择语言：选定后打开创建角色界面
/// </summary>
public class LanguageChoosePanel : UIComponent
{
    private const string windowPath = "Exporter/UI/Login/Prefabs/LanguageChoosePanel";

    private enum EWidget
    {
        Language,
        ConfirmBtn,
    }

    private ComboBtn languageBtn;

    public static LanguageChoosePanel CreateWindow()
    {
        UIWindow window = UIWindowManager.instance.CreateWindow(windowPath, false);
        LanguageChoosePanel panel = window.gameObject.AddComponent<LanguageChoosePanel>();
        panel.Initialize(window);
        return panel;
    }

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        languageBtn = inventory.AddComponent<ComboBtn>((int)EWidget.Language);
        // The combo box is bound to the saved language setting element, and its buttons take their
        // labels from SyetemSetPanel.languageNames, so that list's order must match the setting's
        // values.
        languageBtn.Initialize(m_window, SettingManager.instance.GetElement(ESettingType.Language));
        languageBtn.InitButtons(SyetemSetPanel.languageNames);
        languageBtn.ImmediateSave = true;

        GameObject confirmBtn = inventory.Get((int)EWidget.ConfirmBtn);
        UIEventListener.Get(confirmBtn).SetEvent(UIEventType.PointerClick, OnConfirmBtnClicked);

        // The panel starts hidden; only OnOpen, run by the LanguageChooseOpen event, shows it.
        SetActive(false);
        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener(EventID.LanguageChooseOpen, OnOpen);
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener(EventID.LanguageChooseOpen, OnOpen);
    }

    private void OnOpen()
    {
        SetActive(true);
    }

    private void OnConfirmBtnClicked(UIEvent e)
    {
        // The language is stored before the character-creation window is created and its opening
        // is broadcast.
        languageBtn.SaveValue();
        SetActive(false);
        CreateCharaPanel.CreateWindow();
        EventManager.instance.BroadCast(EventID.CreateCharaPanel_Opened);
    }
}
