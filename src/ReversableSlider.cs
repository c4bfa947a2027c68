/*
 * Maps a slider's fixed 0 to 1 track onto any interval, including one whose minimum is greater
 * than its maximum, which runs the slider backwards. Value converts between the two scales in both
 * directions. OnValueChanged reports the mapped value, and OnPercentageChanged reports the raw
 * track value.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReversableSlider : Chiji.Gameplay.UI.UIComponent
{
    private Slider slider;
    private float minValue = 0;
    private float maxValue = 1;
    private float range = 1;

    public event System.Action<float> OnValueChanged;
    public event System.Action<float> OnPercentageChanged;

    public float Value
    {
        get
        {
            // For example, after SetRange(10, 0), range is -10, so a track value of 0.3 reads as
            // 10 - 3 = 7.
            return slider.value * range + minValue;
        }
        set
        {
            // The clamp bounds are ordered to suit the direction of the interval.
            if (minValue < maxValue)
            {
                value = Mathf.Clamp(value, minValue, maxValue);
            }
            else
            {
                value = Mathf.Clamp(value, maxValue, minValue);
            }
            // Reverses the getter's mapping: with the same range, 7 becomes (7 - 10) / -10 = 0.3.
            slider.value = (value - minValue) / range;
        }
    }

    protected override bool Init()
    {
        slider = GetComponent<Slider>();
        slider.minValue = 0;
        slider.maxValue = 1;
        slider.onValueChanged.AddListener(OnSliderValueChanged);
        return base.Init();
    }

    private void OnSliderValueChanged(float value)
    {
        if(OnValueChanged != null)
        {
            OnValueChanged(value * range + minValue);
        }
        if(OnPercentageChanged != null)
        {
            OnPercentageChanged(value);
        }
    }

    public void SetRange(float min,float max)
    {
        minValue = min;
        maxValue = max;
        range = max - min;
    }

    /// <summary>
    /// Drops every subscriber and the slider listener so a closed component raises nothing.
    /// </summary>
    public override void Close()
    {
        OnValueChanged = null;
        OnPercentageChanged = null;
        slider.onValueChanged.RemoveListener(OnSliderValueChanged);
        base.Close();
    }
}
