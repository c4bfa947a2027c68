/*
 * Binds a reversible slider and a percentage label to one SettingFloat. The slider's range comes
 * from the setting's minimum and maximum. Slider moves update only the label, and SaveValue copies
 * the slider value into the setting and persists it. ResetValue restores the setting's default and
 * pushes it back onto the slider.
 */
using UnityEngine;
using Chiji.Gameplay.UI;
using UnityEngine.UI;
using Chiji.Gameplay.Utilities;

public class SettingSlider : UIComponent
{
    #region ---------- 私有枚举 ----------
    enum EWidget
    {
        Slider,
        PercentText
    }
    #endregion

    #region ---------- 私有变量 ----------
    private ReversableSlider slider;
    private Text percentText;
    private SettingFloat settingFloat;
    #endregion

    #region ---------- 共有方法 ----------

    /// <summary>
    /// The setting has to be stored before the base Initialize, because Init reads its range and
    /// value.
    /// </summary>
    public void Initialize(UIWindow window, SettingFloat settingFloat)
    {
        this.settingFloat = settingFloat;
        Initialize(window);
    }

    #endregion

    #region ---------- 受保护方法 ----------

    protected override bool Init()
    {
        var widget = GetComponent<GameObjectInventory>();
        slider = widget.AddComponent<ReversableSlider>((int)EWidget.Slider);
        slider.Initialize(m_window);
        slider.OnPercentageChanged += OnSliderPercentageChanged;
        // Sets the range before UpdateWidget assigns the value.
        slider.SetRange(settingFloat.MinValue, settingFloat.MaxValue);
        percentText = widget.GetComponent<Text>((int)EWidget.PercentText);
        UpdateWidget();
        return base.Init();
    }
    #endregion

    #region ---------- 私有方法 ----------
    private void OnSliderPercentageChanged(float value)
    {
        // Fires on every slider move; the setting itself stays unchanged until SaveValue.
        percentText.text = NumericStringManager.instance.GetPercentage(value);
    }

    public void ResetValue()
    {
        settingFloat.ResetValue();
        UpdateWidget();
    }

    public void SaveValue()
    {
        settingFloat.Value = slider.Value;
        settingFloat.SaveValue();
    }

    public void UpdateWidget()
    {
        slider.Value = settingFloat.Value;
    }
    #endregion
}
