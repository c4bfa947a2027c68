/*
 * Draws a battle map (mini or big) and keeps its poison, safe and bomb circles in step with the
 * world circles that arrive as events. Init loads a per-mode BattleMapConfig copy, wires child
 * widgets from the GameObjectInventory by EWidget slot, and works out scale2Canvas, the factor
 * from world units to map canvas units. The event handlers store the latest AreaCircle values and
 * resize the circle widgets through SyncFromCircle. BattleMainPanel calls UpdateLogic every frame;
 * it hands the camera's attached target to the virtual UpdateMap and re-syncs the poison circle
 * every updateInterval seconds while the circle is shrinking.
 */
using System;
using System.Collections.Generic;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.Util;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base for MiniMap and BigMap; GetConfig picks its prefab path by testing which of the two this
/// instance is.
/// </summary>
public class BattleMap : UIComponent
{
    /// <summary>
    /// Prefab paths of config holders. GetConfig chooses one by map kind (mini or big) and by mode
    /// (Titan, guide or normal battle).
    /// </summary>
    public const string BattleMiniMapConfigPath = "Exporter/UI/Battle/Prefab/Map/BattleMiniMap";
    public const string BattleBigMapConfigPath = "Exporter/UI/Battle/Prefab/Map/BattleBigMap";
    public const string GuideMiniMapConfigPath = "Exporter/UI/Battle/Prefab/Map/GuideMiniMap";
    public const string GuideBigMapConfigPath = "Exporter/UI/Battle/Prefab/Map/GuideBigMap";

    public const string TitanMiniMapConfigPath = "Exporter/UI/Battle/Prefab/Map/TitanMiniMap";
    public const string TitanBigMapConfigPath = "Exporter/UI/Battle/Prefab/Map/TitanBigMap";


    /// <summary>
    /// Each value is the slot number passed to the GameObjectInventory to find that child widget;
    /// Count is not a slot.
    /// </summary>
    public enum EWidget
    {
        MapBg = 0,
        DangerRoot,
        Cursor,
        OuterPoi,
        InnerPoi,
        BombCircle,
        HorzScale,
        VertScale,
        Mask,
        SignalRoot,
        AirDropMark,
        Count,
    }

    /// <summary>
    /// World-to-canvas factor, measured from the map background's width after Init sizes it. Every
    /// circle position and radius is multiplied by it.
    /// </summary>
    public float scale2Canvas = 0f;

    protected GameObjectInventory inventory = null;
    protected BattleMapConfig config = null;

    protected RectTransform mapTrans = null;
    protected RectTransform dangerRootTrans = null;
    protected RectTransform signalRootTrans = null;
    protected RectTransform maskTrans = null;
    protected LineCircle outerPoiCircle = null;
    protected LineCircle innerPoiCircle = null;
    protected RectTransform bombTrans = null;
    protected SignalMarkCollection markCollection = null;
    protected BattleAirDropSignalWidget airDropMarkPool = null;

    /// <summary>
    /// Latest circles from AreaCircle_Poison_Update, kept so UpdateLogic can re-sync the poison
    /// circle while it shrinks; this class stores preCircle but does not draw it.
    /// </summary>
    protected AreaCircle poisonCircle;
    protected AreaCircle safeCircle;
    protected AreaCircle preCircle;
    protected bool isStartShrink = false;

    private MapScale horzScale;
    private MapScale vertScale;

    /// <summary>
    /// Countdown to the next throttled resync. It starts at 0, so the first active UpdateLogic call
    /// resyncs at once.
    /// </summary>
    private float updateTime = 0f;
    private float updateInterval = 0.1f;

    protected override bool Init()
    {
        //获取地图配置
        config = GetConfig();

        inventory = GetComponent<GameObjectInventory>();
        mapTrans = inventory.GetComponent<RectTransform>((int)EWidget.MapBg, false);
        dangerRootTrans = inventory.GetComponent<RectTransform>((int)EWidget.DangerRoot, false);
        outerPoiCircle = inventory.AddComponent<LineCircle>((int)EWidget.OuterPoi);
        outerPoiCircle.Initialize(m_window);
        innerPoiCircle = inventory.AddComponent<LineCircle>((int)EWidget.InnerPoi);
        innerPoiCircle.Initialize(m_window);
        bombTrans = inventory.GetComponent<RectTransform>((int)EWidget.BombCircle, false);
        maskTrans = inventory.GetComponent<RectTransform>((int)EWidget.Mask, false);

        markCollection = inventory.AddComponent<SignalMarkCollection>((int)EWidget.SignalRoot);
        markCollection.Initialize(m_window, config);
        signalRootTrans = inventory.GetComponent<RectTransform>((int)EWidget.SignalRoot, false);

        airDropMarkPool = inventory.AddComponent<BattleAirDropSignalWidget>((int)EWidget.AirDropMark);
        airDropMarkPool.Initialize(m_window, config);

        horzScale = inventory.AddComponent<MapScale>((int)EWidget.HorzScale);
        horzScale.Initialize(m_window, EAxis.Horizontal, config);
        vertScale = inventory.AddComponent<MapScale>((int)EWidget.VertScale);
        vertScale.Initialize(m_window, EAxis.Vertical, config);

        // With fetchParent set, the mask's rect size replaces the prefab's initSize so the map
        // fills its mask. halfMaskSize is always taken from the mask and later bounds the off-map
        // marks.
        if (config.fetchParent)
        {
            config.initSize = maskTrans.rect.size;
        }
        config.halfMaskSize = maskTrans.rect.size / 2f;
        // config.scale2Canvas comes from initSize, while the field below reads the background rect
        // after sizeDelta is applied. Example: a width of 800 over a land width of 8000 gives 0.1.
        config.scale2Canvas = config.initSize.x / GlobalDefine.SceneLandSize.x;
        mapTrans.sizeDelta = config.initSize;
        scale2Canvas = mapTrans.rect.width / GlobalDefine.SceneLandSize.x;
        inventory.GetComponent<Image>((int)EWidget.MapBg, false).SetSpriteSafely(config.mapSprite);

        return base.Init();
    }

    protected override void OnEndOfInit()
    {
        // Broadcasts a request for circle updates only after every circle widget exists, so a
        // reply can be drawn at once.
        EventManager.instance.BroadCast(EventID.AreaCircle_RequestUpdate);
    }


    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<AreaCircle, AreaCircle, AreaCircle>(EventID.AreaCircle_Poison_Update, OnAreaCirclePoisonUpdate);
        EventManager.instance.RegisterListener<bool, float>(EventID.AreaCircle_Poison_StartFlagUpdate, OnAreaCirclePoisonStartFlagUpdate);

        EventManager.instance.RegisterListener(EventID.AreaCircle_Poison_Init, OnAreaCirclePoisonInit);
        EventManager.instance.RegisterListener<AreaCircle>(EventID.AreaCircle_Bomb_Update, OnAreaCircleBombUpdate);
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<AreaCircle, AreaCircle, AreaCircle>(EventID.AreaCircle_Poison_Update, OnAreaCirclePoisonUpdate);
        EventManager.instance.RemoveListener<bool, float>(EventID.AreaCircle_Poison_StartFlagUpdate, OnAreaCirclePoisonStartFlagUpdate);

        EventManager.instance.RemoveListener(EventID.AreaCircle_Poison_Init, OnAreaCirclePoisonInit);
        EventManager.instance.RemoveListener<AreaCircle>(EventID.AreaCircle_Bomb_Update, OnAreaCircleBombUpdate);
    }

    /// <summary>
    /// Only records the flag, which UpdateLogic reads to decide whether to keep re-syncing the
    /// poison circle; the time argument is ignored here.
    /// </summary>
    protected virtual void OnAreaCirclePoisonStartFlagUpdate(bool startFlag, float time)
    {
        isStartShrink = startFlag;
    }

    /// <summary>
    /// p is the poison circle, s the safe circle, and a is kept in preCircle; a null p or s hides
    /// its widget.
    /// </summary>
    private void OnAreaCirclePoisonUpdate(AreaCircle p, AreaCircle s, AreaCircle a)
    {
        poisonCircle = p;
        safeCircle = s;
        preCircle = a;
        SyncFromCircle(outerPoiCircle, poisonCircle);
        SyncFromCircle(innerPoiCircle,safeCircle);  //及时收缩后的circle
    }

    /// <summary>
    /// Clears both circles so their widgets hide; preCircle keeps its old value.
    /// </summary>
    protected virtual void OnAreaCirclePoisonInit()
    {
        safeCircle = null;
        poisonCircle = null;
        SyncFromCircle(outerPoiCircle, poisonCircle);
        SyncFromCircle(innerPoiCircle, safeCircle);  //及时收缩后的circle
    }

    private void OnAreaCircleBombUpdate(AreaCircle b)
    {
        SyncFromCircle(bombTrans, b);
    }

    /// <summary>
    /// RectTransform variant, used for the bomb circle, sizes the rect to the diameter. Example:
    /// radius 500 at world (1000, 2000) with scale2Canvas 0.1 gives a 100x100 rect anchored at
    /// (100, 200). A null circle hides the object.
    /// </summary>
    private void SyncFromCircle(RectTransform rTrans, AreaCircle circle)
    {
        if (circle != null)
        {
            float size = circle.radius * 2 * scale2Canvas;
            rTrans.sizeDelta = new Vector2(size, size);
            rTrans.anchoredPosition = circle.position * scale2Canvas;
            rTrans.gameObject.SetActiveSafely(true);
        }
        else
        {
            rTrans.gameObject.SetActiveSafely(false);
        }
    }

    /// <summary>
    /// LineCircle variant sets the radius instead of the diameter and moves the local position
    /// instead of anchoredPosition; a null circle hides it.
    /// </summary>
    private void SyncFromCircle(LineCircle lineCircle,AreaCircle circle)
    {
        if (circle != null)
        {
            lineCircle.Radius = circle.radius * scale2Canvas;
            lineCircle.transform.localPosition = circle.position * scale2Canvas;
            lineCircle.gameObject.SetActiveSafely(true);
        }
        else
        {
            lineCircle.gameObject.SetActiveSafely(false);
        }
    }
    

    private BattleMapConfig GetConfig()
    {
        // Guide mode needs both a negative s_cur_fight_scene_uid and the NewbieGuide fight mode;
        // Titan mode is tested first below and wins over guide mode.
        bool isGuideMode = (int)CtiUtility.s_cur_fight_scene_uid < 0 && CtiDedicateServer.instance.g_fightMode == Io.Dranonix.ChijiProtocol.Pb.FightMode.NewbieGuide; //是否是引导
        string configPath = string.Empty;

        if (this is MiniMap)
        {
            if (CtiUtility.IsTitanMode())
            {
                configPath = TitanMiniMapConfigPath;
            }
            else if (isGuideMode)
            {
                configPath = GuideMiniMapConfigPath;
            }
            else
            {
                configPath = BattleMiniMapConfigPath;
            }
          
        }
        else if (this is BigMap)
        {
            if (CtiUtility.IsTitanMode())
            {
                configPath = TitanBigMapConfigPath;
            }
            else if (isGuideMode)
            {
                configPath = GuideBigMapConfigPath;
            }
            else
            {
                configPath = BattleBigMapConfigPath;
            }
        }

        // Returns null when the prefab or its BattleMapConfig component is missing.
        GameObject loadObj = SA.Common.ResourceManager.instance.GetPrefab(configPath, false);
        if (loadObj != null)
        {
            BattleMapConfig config = loadObj.GetComponent<BattleMapConfig>();
            if (config != null)
            {
                // The copy is added to this GameObject, so Init writes initSize, halfMaskSize and
                // scale2Canvas on the copy rather than on the loaded prefab.
                return config.CopyTo(gameObject);
            }
        }
        return null;
    }

    public void UpdateLogic(float deltaTime)
    {
        // With no valid battle camera or no attached target, both UpdateMap and the throttled
        // resync are skipped for this frame.
        if (!CameraSystem.instance.IsBattleCameraValid())
        {
            return;
        }

        GameObject attachedTarget = CameraSystem.instance.battleCamera.AttachedTarget;
        if (attachedTarget == null)
        {
            return;
        }

        UpdateMap(attachedTarget, deltaTime);

        // Throttle: the poison circle is re-synced at most once per updateInterval (0.1 s), and
        // only while the map is active and shrinking. It re-reads the stored poisonCircle object.
        updateTime -= deltaTime;
        if (updateTime < 0f && IsActive)
        {
            updateTime = updateInterval;

            if (isStartShrink)
            {
                SyncFromCircle(outerPoiCircle, poisonCircle);
            }

        }
    }

    /// <summary>
    /// Hook for subclasses, called every frame before the throttle with the camera's attached
    /// target; it is empty here.
    /// </summary>
    protected virtual void UpdateMap(GameObject attachedTarget, float deltaTime)
    {

    }
}
