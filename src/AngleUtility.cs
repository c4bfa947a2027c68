/*
 * Wraps angles in degrees into 0 to 360 or -180 to 180, and clamps an angle to a range given as
 * offsets from a current angle, wrapping bounds and input so the range may cross the ±180 seam.
 */
using UnityEngine;

public static class AngleUtility
{
    /// <summary>
    /// 调整欧拉角的数值范围为 0到360度之间的数（任意角度-->0到360度之间）
    /// </summary>
    /// <param name="angle"></param>
    /// <returns></returns>
    public static float RestrictAngleP(float angle)
    {
        // Example: -30 becomes 330; 720 becomes 0.
        while (angle < 0f) { angle += 360f; }
        while (angle >= 360f) { angle -= 360f; }
        return angle;
    }

    public static Vector3 RestrictEulerAnglesP(this Vector3 vec)
    {
        vec.x = RestrictAngleP(vec.x);
        vec.y = RestrictAngleP(vec.y);
        vec.z = RestrictAngleP(vec.z);

        return vec;
    }

    /// <summary>
    /// 调整角度数值的范围为-180到180度之间的数值
    /// </summary>
    /// <param name="angle"></param>
    /// <returns></returns>
    public static float RestrictInnerAngle(float angle)
    {
        // Repeat yields 0 up to just below 360, so 190 gives Repeat(370, 360) = 10, then -170.
        return Mathf.Repeat(angle + 180f, 360f) - 180f;
    }

    /// <summary>
    /// 本方法用于调整角度值角度值，使其边为从-180到180据的范围，
    /// 并调整输入的值的比较底线，使其内角的比较不会受限
    /// </summary>
    /// <param name="currentAngle"></param>
    /// <param name="angle"></param>
    /// <param name="firstAmount"></param>
    /// <param name="secondAmount"></param>
    /// <returns></returns>
    public static float RestrictAngleBetween(float currentAngle, float angle, float firstAmount, float secondAmount)
    {
        var min = RestrictInnerAngle(currentAngle + firstAmount);
        var max = RestrictInnerAngle(currentAngle + secondAmount);
        // Keeps the range continuous across the seam: current 170 with offsets -20 and 30 gives
        // min 150 and max -160, raised here to 200.
        if (max < min)
        {
            max += 360f;
        }
        angle = RestrictInnerAngle(angle);
        // Moves the input into the bounds' span: -170 is below 200 - 360, becomes 190 and lies
        // inside 150..200.
        if (angle < max - 360f) { angle += 360f; }
        else if (angle > min + 360f) { angle -= 360f; }

        return Mathf.Clamp(angle, min, max);
    }
}
