/*
 * Links a 0–100 slider to the voice chat volume. The slider starts from the stored volume setting.
 * Each change is sent straight to the voice API and written back to the setting.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;

public class VolumeSetPanel : UIComponent
{
    #region ---------- 私有变量 ----------

    private Slider volumeSlider;
    private Text volumeText;

    #endregion

    #region ---------- 受保护方法 ----------

    protected override bool Init()
    {
        volumeSlider = gameObject.FindChildComponent<Slider>("Volume1/Slider");
        volumeText = gameObject.FindChildComponent<Text>("Volume1/Percent");

        volumeSlider.minValue = 0;
        volumeSlider.maxValue = 100;
        // Sets the stored value before the listener is attached, so loading it does not fire
        // OnSliderValueChanged.
        volumeSlider.value = SettingManager.instance.GetInt(ESettingType.YouMeVolume);
        volumeSlider.onValueChanged.AddListener(OnSliderValueChanged);
        return base.Init();
    }

    private void OnSliderValueChanged(float value)
    {
        // The float slider value is cast to uint for the voice API and to int for the setting.
        YouMe.YouMeVoiceAPI.GetInstance().SetVolume((uint)volumeSlider.value);
        Debug.Log("[YouMe] OnSliderValueChanged value:" + (int)value);
        int checkVolume = YouMe.YouMeVoiceAPI.GetInstance().GetVolume();
        SettingManager.instance.SetInt(ESettingType.YouMeVolume, (int)value);
    }
    #endregion

    #region ---------- 公有方法 ----------
    /// <summary>
    /// Each slider change already writes the setting, so saving adds no step here.
    /// </summary>
    public void SaveValue()
    {
    }

    public void ResetValue()
    {
    }
    #endregion
}
