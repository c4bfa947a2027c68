/*
 * Sets up the language and quality pickers as combo buttons bound to their SettingManager entries.
 * The language buttons are built from display names and the quality buttons from numeric ids.
 * SettingPanel calls SaveValue and ResetValue here, and both are forwarded to each of the two
 * pickers.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;

public class SyetemSetPanel : UIComponent
{
    #region ---------- 私有枚举 ----------

    private enum EWidget
    {
        Language,
        Quality
    }

    #endregion

    #region ---------- 公有常量 ----------
    /// <summary>
    /// Display names in the order the language buttons are built; an entry's position is its button
    /// index.
    /// </summary>
    public static readonly string[] languageNames = 
    {
        "简体中文",
        "English",
        "русский язык",
        "ภาษาไทย",
        "Tiếng Việt",
        "Melayu",
        "Pilipino",
        "한국어",
        "繁體中文",
        "Indonesia",
        "Deutsch",
        "Français",
        "Português",
        "日本語",
        // 土耳其
        "Türkçe",
        "Español",
        "Italiano"
    };

    #endregion

    #region ---------- 私有常量 ----------

    /// <summary>
    /// Numeric ids handed to the int-array overload of InitButtons, one button per entry.
    /// </summary>
    private static readonly int[] qualityIds =
    {
        19043, 19044, 19045 , 19188
    };

    #endregion

    #region ---------- 私有变量 ----------

    private ComboBtn languageBtn;
    private ComboBtn qualityBtn;

    #endregion

    #region ---------- 受保护方法 ----------
    protected override bool Init()
    {
        var widget = GetComponent<GameObjectInventory>();

        languageBtn = widget.AddComponent<ComboBtn>((int)EWidget.Language);
        languageBtn.Initialize(m_window, SettingManager.instance.GetElement(ESettingType.Language));
        languageBtn.InitButtons(languageNames);
        // Only the language picker is flagged ImmediateSave; the quality picker is left at the
        // default for that flag.
        languageBtn.ImmediateSave = true;

        qualityBtn = widget.AddComponent<ComboBtn>((int)EWidget.Quality);
        qualityBtn.Initialize(m_window, SettingManager.instance.GetElement(ESettingType.Quality));
        qualityBtn.InitButtons(qualityIds);

        

        return base.Init();
    }  
    #endregion

    #region ---------- 公有方法 ----------
    public void SaveValue()
    {
        languageBtn.SaveValue();

        qualityBtn.SaveValue();
    }

    public void ResetValue()
    {
        languageBtn.ResetValue();
        qualityBtn.ResetValue();
    }
    #endregion
}
