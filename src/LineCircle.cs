/*
 * Draws a map circle as a square UI rect whose side follows the radius plus one line width.
 * Setting Radius or WidthScale resizes the rect at once.
 */
using Chiji.Gameplay.UI;
using UnityEngine;

/// <summary>
/// 地图上的圆圈（毒圈、安全区）：以线条画成的圆，半径为画布单位；
/// 地图缩放时通过 WidthScale 保持线宽不变
/// </summary>
public class LineCircle : UIComponent
{
    private const float LineWidth = 2f;

    private float radius;
    private float widthScale = 1f;

    /// <summary>
    /// 半径
    /// </summary>
    public float Radius
    {
        get { return radius; }
        set
        {
            // A negative radius is clamped to 0, which leaves a square exactly one line width
            // wide.
            radius = Mathf.Max(0f, value);
            Refresh();
        }
    }

    /// <summary>
    /// 线宽缩放
    /// </summary>
    public float WidthScale
    {
        get { return widthScale; }
        set
        {
            widthScale = value;
            Refresh();
        }
    }

    protected override bool Init()
    {
        Refresh();
        return base.Init();
    }

    /// <summary>
    /// 圆的外框：直径加上一条线宽
    /// </summary>
    private void Refresh()
    {
        RectTransform rectTrans = transform as RectTransform;
        if (rectTrans != null)
        {
            // For example, radius 50 and widthScale 1.5 give 50*2 + 2*1.5 = 103 units per side.
            float size = radius * 2f + LineWidth * widthScale;
            rectTrans.sizeDelta = new Vector2(size, size);
        }
    }
}
