/*
 * A circle stored as a 2D centre and radius, which can be set by blending two other circles or
 * copying one.
 */
using UnityEngine;

public class AreaCircle
{
    public Vector2 position;
    public float radius;

    public AreaCircle()
    {
    }

    /// <summary>
    /// Overwrites this circle: f of 0 gives a, 1 gives b, and Unity's Lerp clamps f outside that
    /// range.
    /// </summary>
    public void Lerp(AreaCircle a, AreaCircle b, float f)
    {
        this.position = Vector2.Lerp(a.position, b.position, f);
        this.radius = Mathf.Lerp(a.radius, b.radius, f);
    }

    public void Copy(AreaCircle target)
    {
        this.position = target.position;
        this.radius = target.radius;
    }
}
