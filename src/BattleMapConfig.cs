/*
 * Holds per-map layout data read by the maps and marks; CopyTo adds a new instance to a GameObject
 * and copies the sprite, type, fetchParent, initSize and scale names.
 */
using UnityEngine;

public class BattleMapConfig : MonoBehaviour
{
    //储存地图的基础数据

    public Sprite mapSprite;

    public EMapType mapType;

    /// <summary>
    /// When true, BattleMap.Init replaces initSize with the mask's rect size.
    /// </summary>
    public bool fetchParent;

    //如果fetchparent为false
    //这个顶替mask
    public Vector2 initSize;
    //用来限制Poi这样的点的范围，比Mask小，起到缓冲作用
    public Vector2 halfMaskSize;

    public Vector2 centerPos;

    public string[] horzScaleNames;
    public string[] vertScaleNames;

    public float scale2Canvas;

    public BattleMapConfig CopyTo(GameObject go)
    {
        BattleMapConfig ret = go.AddComponent<BattleMapConfig>();
        ret.mapSprite = mapSprite;
        ret.mapType = mapType;
        ret.fetchParent = fetchParent;
        ret.initSize = initSize;
        ret.horzScaleNames = horzScaleNames;
        ret.vertScaleNames = vertScaleNames;

        return ret;
    }

}
