/*
 * Base for player-linked map marks. It holds a normalised position, posScale, and turns it into an
 * on-screen offset, either by clamping into the map config's mask rectangle or by projecting onto
 * a horizontal strip described by a DirectionRoolContext. Initialize with window, config and
 * context must run before SetPlayer, which stores the id and index and calls the OnPlayerUpdate
 * hook.
 */
using Chiji.Game.Player;
using Chiji.Gameplay.UI;
using UnityEngine;

public class BattleMapBaseSignalMark : UIComponent
{
    protected int playerId;
    protected int index;
    protected BattleMapConfig mapConfig;
    protected DirectionRoolContext roolContext;

    protected RectTransform rectTrans;

    protected Vector2 posScale;

    private float cachedScale;
    private float cachedAngleZ;

    /// <summary>
    /// The setters touch the transform only on changes above 1 degree or 0.001 scale; cachedAngleZ
    /// and cachedScale both start at 0.
    /// </summary>
    public virtual float eulerAngleZ
    {
        set
        {
            if (Mathf.Abs(cachedAngleZ - value) > 1)
            {
                cachedAngleZ = value;
                transform.localEulerAngles = Vector3.forward * value;
            }
        }
    }

    public virtual float scale
    {
        set
        {
            if (Mathf.Abs(cachedScale - value) > 0.001f)
            {
                cachedScale = value;
                transform.localScale = new Vector3(value, value, 1);
            }

        }
    }

    public void Initialize(UIWindow window, BattleMapConfig mapConfig, DirectionRoolContext roolContext)
    {
        this.mapConfig = mapConfig;
        this.roolContext = roolContext;
        Initialize(window);
    }

    protected override bool Init()
    {
        rectTrans = transform as RectTransform;
        return base.Init();
    }

    public void SetPlayer(int playerId, int index)
    {
        this.index = index;
        this.playerId = playerId;
        OnPlayerUpdate();
    }

    /// <summary>
    /// The map point is centerPos + initSize * posScale, compared with halfMaskSize. Example:
    /// initSize 1000, centerPos 0 and posScale.x 0.3 give x = 300, outside a half size of 100.
    /// </summary>
    public bool IsInLimitRect()
    {
        float x = mapConfig.centerPos.x + mapConfig.initSize.x * posScale.x;
        float y = mapConfig.centerPos.y + mapConfig.initSize.y * posScale.y;
        return IsInLimitRect(x, y);
    }


    public bool IsInLimitRect(Vector2 localPos)
    {
        return IsInLimitRect(localPos.x, localPos.y);
    }

    public bool IsInLimitRect(float localPosX, float localPosY)
    {
        return (Mathf.Abs(localPosX) <= mapConfig.halfMaskSize.x && Mathf.Abs(localPosY) <= mapConfig.halfMaskSize.y);
    }

    /// <summary>
    /// Outside the rectangle, the direction is divided by its larger absolute component so that
    /// component becomes 1, which puts the point on the border. Example: point (300, 150) with half
    /// size (100, 100) gives dir (0.894, 0.447), cross 0.894 and result (100, 50), before centerPos
    /// is subtracted.
    /// </summary>
    public Vector2 LimitByMapConfig()
    {
        float x = mapConfig.centerPos.x + mapConfig.initSize.x * posScale.x;
        float y = mapConfig.centerPos.y + mapConfig.initSize.y * posScale.y;

        Vector2 localPos = Vector2.zero;

        //检测是否在限制区域内
        if (!IsInLimitRect(x, y))
        {
            //在限制区域外找一个点做最短距离相切
            //即不在限制区域内的部分也要暴露出来
            Vector2 dir = new Vector2(x, y).normalized;

            float cross = Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            //cross不可能为0
            if (cross < float.Epsilon)
            {
                cross = 1;
            }
            localPos = new Vector2(dir.x / cross * mapConfig.halfMaskSize.x, dir.y / cross * mapConfig.halfMaskSize.y);
        }
        else
        {
            //在限制区域内
            localPos = new Vector2(x, y);
        }

        return localPos - mapConfig.centerPos;
    }

    /// <summary>
    /// Horizontal offset from the signed angle (kept in radius), which is asin of the rotated x
    /// over the distance. In front the mapping is linear: 30 degrees with midWidth 200 gives 33.3.
    /// Behind, the mark lands in a side band past midWidth/2: 60 degrees with sideWidth 100 gives
    /// 30/90*100 + 100 = 133.3.
    /// </summary>
    public float LimitByRoolContext()
    {
        Vector3 pos = new Vector3(posScale.x * GlobalDefine.SceneLandSize.x, 0, posScale.y * GlobalDefine.SceneLandSize.y) - roolContext.centerPos;
        pos.y = 0;
        Vector3 limitPos = roolContext.inverseRotation * pos;
        float radius = Mathf.Abs(pos.magnitude) > float.Epsilon ? Mathf.Asin(limitPos.x / pos.magnitude) * Mathf.Rad2Deg : 0;
        if (limitPos.z < 0)
        {
            float sign = radius > 0 ? 1 : -1;
            return sign * ((90 - Mathf.Abs(radius)) / 90 * roolContext.sideWidth + roolContext.midWidth / 2);
        }
        else
        {
            return radius / 180 * roolContext.midWidth;
        }
    }

    protected virtual void OnPlayerUpdate()
    {
    }
}
