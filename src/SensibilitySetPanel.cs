/*
 * Binds six sliders to the stored Normal, Aim, Scope2, Scope4, Scope8 and Eye camera-speed
 * settings, and forwards save and reset to each of them. Init must run before SaveValue or
 * ResetValue, because those methods use the slider fields it assigns.
 */
using UnityEngine;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;

public class SensibilitySetPanel : UIComponent
{
    /// <summary>
    /// Values are child indices in the GameObjectInventory, so their order must match the prefab's
    /// children.
    /// </summary>
    private enum EWidget
    {
        NormalSensibility,
        AimSensibility,
        Scope2Sensibility,
        Scope4Sensibility,
        Scope8Sensibility,
        EyeSensibility,
    }

    SettingSlider normalSlider;
    SettingSlider aimSlider;
    SettingSlider scope2Slider;
    SettingSlider scope4Slider;
    SettingSlider scope8Slider;
    SettingSlider eyeSlider;

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();

        normalSlider = inventory.AddComponent<SettingSlider>((int)EWidget.NormalSensibility);
        // Each slider is created on its inventory child and given the matching setting; as gives
        // null if that element is not a SettingFloat.
        normalSlider.Initialize(m_window, SettingManager.instance.GetElement(ESettingType.NormalCameraSpeed) as SettingFloat);

        aimSlider = inventory.AddComponent<SettingSlider>((int)EWidget.AimSensibility);
        aimSlider.Initialize(m_window, SettingManager.instance.GetElement(ESettingType.AimCameraSpeed) as SettingFloat);

        scope2Slider = inventory.AddComponent<SettingSlider>((int)EWidget.Scope2Sensibility);
        scope2Slider.Initialize(m_window, SettingManager.instance.GetElement(ESettingType.Scope2CameraSpeed) as SettingFloat);

        scope4Slider = inventory.AddComponent<SettingSlider>((int)EWidget.Scope4Sensibility);
        scope4Slider.Initialize(m_window, SettingManager.instance.GetElement(ESettingType.Scope4CameraSpeed) as SettingFloat);

        scope8Slider = inventory.AddComponent<SettingSlider>((int)EWidget.Scope8Sensibility);
        scope8Slider.Initialize(m_window, SettingManager.instance.GetElement(ESettingType.Scope8CameraSpeed) as SettingFloat);

        eyeSlider = inventory.AddComponent<SettingSlider>((int)EWidget.EyeSensibility);
        eyeSlider.Initialize(m_window, SettingManager.instance.GetElement(ESettingType.EyeCameraSpeed) as SettingFloat);

        return base.Init();
    }

    public void SaveValue()
    {
        // Calls each slider's SaveValue in enum order, since this panel keeps no values of its
        // own.
        normalSlider.SaveValue();
        aimSlider.SaveValue();
        scope2Slider.SaveValue();
        scope4Slider.SaveValue();
        scope8Slider.SaveValue();
        eyeSlider.SaveValue();
    }

    public void ResetValue()
    {
        // Each slider resets through its own ResetValue, and the slider and its setting decide the
        // value it returns to.
        normalSlider.ResetValue();
        aimSlider.ResetValue();
        scope2Slider.ResetValue();
        scope4Slider.ResetValue();
        scope8Slider.ResetValue();
        eyeSlider.ResetValue();
    }
}
