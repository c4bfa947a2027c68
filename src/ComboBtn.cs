/*
 * Drives a drop-down bound to a SettingEnum. Init finds the label and option list by EWidget
 * index, hides the list and toggles it on click. InitButtons fills the option entries from names
 * or localization ids. Picking an entry writes its index to the setting and refreshes the label.
 * InitButtons reads optionList, so it must run after Init.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 下拉选择按钮：绑定一个枚举设置项，点击展开选项列表，选中后显示在按钮上（可立即保存）
/// </summary>
public class ComboBtn : UIComponent
{
    /// <summary>
    /// The member order gives the indices into the GameObjectInventory: SelectedText is 0 and
    /// OptionList is 1.
    /// </summary>
    private enum EWidget
    {
        SelectedText,
        OptionList,
    }

    /// <summary>
    /// 选中后立即保存设置
    /// </summary>
    public bool ImmediateSave;

    /// <summary>
    /// This stays null when the element is not a SettingEnum. Every use checks for null, and the
    /// label then shows option 0.
    /// </summary>
    private SettingEnum setting;
    private Text selectedText;
    private GameObject optionList;
    private string[] optionNames;
    private int[] optionIds;

    public void Initialize(UIWindow window, SettingElement element)
    {
        // The setting is assigned before Initialize(window) so that it is already set if that call
        // leads to Init.
        setting = element as SettingEnum;
        Initialize(window);
    }

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        selectedText = inventory.GetComponent<Text>((int)EWidget.SelectedText);
        optionList = inventory.Get((int)EWidget.OptionList);
        optionList.SetActive(false);
        UIEventListener.Get(gameObject).SetEvent(UIEventType.PointerClick, OnClicked);
        return base.Init();
    }

    /// <summary>
    /// 以字符串作为选项
    /// </summary>
    public void InitButtons(string[] names)
    {
        optionNames = names;
        // Only one of the two arrays is kept, and the other is cleared. This lets UpdateSelected
        // and BuildOptions tell which kind of options is in use.
        optionIds = null;
        BuildOptions(names.Length);
    }

    /// <summary>
    /// 以本地化文本 id 作为选项
    /// </summary>
    public void InitButtons(int[] localizationIds)
    {
        optionIds = localizationIds;
        optionNames = null;
        BuildOptions(localizationIds.Length);
    }

    private void BuildOptions(int count)
    {
        GameObjectInventory listInventory = optionList.GetComponent<GameObjectInventory>();
        for (int i = 0; i < count; i++)
        {
            // Entry i of the list's inventory becomes option i, so count must not exceed the
            // number of prepared entries.
            GameObject option = listInventory.Get(i);
            if (optionIds != null)
            {
                LocalizationText text = option.GetComponent<LocalizationText>();
                if (text == null)
                {
                    text = option.AddComponent<LocalizationText>();
                    text.Initialize(m_window);
                    m_window.AddLocalizationWidget(text);
                }
                text.Id = optionIds[i];
            }
            else
            {
                Text text = option.GetComponent<Text>();
                if (text == null)
                {
                    text = option.AddComponent<Text>();
                }
                text.text = optionNames[i];
            }
            // Each lambda needs its own copy of i so that it reports its own option index.
            int optionIndex = i;
            UIEventListener.Get(option).SetEvent(UIEventType.PointerClick, e => OnOptionClicked(optionIndex));
        }
        UpdateSelected();
    }

    private void OnClicked(UIEvent e)
    {
        optionList.SetActive(!optionList.activeSelf);
    }

    private void OnOptionClicked(int index)
    {
        optionList.SetActive(false);
        if (setting != null)
        {
            setting.Index = index;
            if (ImmediateSave)
            {
                setting.SaveValue();
            }
        }
        UpdateSelected();
    }

    private void UpdateSelected()
    {
        // An index at or beyond the array length leaves the label as it was.
        int index = setting != null ? setting.Index : 0;
        if (optionNames != null && index < optionNames.Length)
        {
            selectedText.text = optionNames[index];
        }
        else if (optionIds != null && index < optionIds.Length)
        {
            selectedText.text = Singleton<Chiji.Game.Data.StaticDataManager>.instance.GetLocalizationText(optionIds[index]);
        }
    }

    public void SaveValue()
    {
        if (setting != null)
        {
            setting.SaveValue();
        }
    }

    public void ResetValue()
    {
        if (setting != null)
        {
            setting.ResetValue();
        }
        // Refreshes the label, since ResetValue may change setting.Index.
        UpdateSelected();
    }
}
