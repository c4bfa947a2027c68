/*
 * Shows arrows pointing toward players outside the host's team who attack from beyond the area the
 * minimap shows. OnActorAttack turns the attacker's world position into 0-1 land coordinates,
 * reuses or fetches one pooled WarnDir per player id, and starts a VisibleTime timer; OnTimeUp
 * returns the arrow to the pool. UpdateFloat advances the timers, and UpdatePos turns each live
 * arrow using the host's coordinates.
 */
using System;
using System.Collections.Generic;
using Chiji.Game.Player;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;

public class BattleMapAttackWarnWidget : UIComponent, IUpdatable
{
    /// <summary>
    /// One pooled arrow, rotated about Z to point from the host toward its stored player position.
    /// </summary>
    private class WarnDir : UIComponent
    {
        private float dir;
        private Vector2 posScale; //队友位置标准化坐标(0-1)，用于求xy轴的比例

        public void SetPos(Vector2 posScale)
        {
            this.posScale = posScale;
        }

        /// <summary>
        /// Angle in degrees comes from Atan of dy/dx, plus 180 when dx is negative to cover the
        /// left half. Example: a difference of (-1, 1) gives -45 + 180 = 135. The transform is
        /// rewritten only when the angle changes by more than 1 degree, and dir starts at 0.
        /// </summary>
        public void UpdateDir(Vector2 hostPosScale)
        {
            Vector2 dif = posScale - hostPosScale;
            float dir = Mathf.Atan(dif.y / dif.x) * 180 / Mathf.PI;
            if (dif.x < 0)
            {
                dir = dir + 180;
            }
            if (Mathf.Abs(dir - this.dir) > 1f)
            {
                this.dir = dir;
                transform.localEulerAngles = new Vector3(0, 0, dir);
            }
        }
    }

    private const float VisibleTime = 1;
    /// <summary>
    /// Pool size given to SimpleObjPool.Init together with OnCellInit, which builds each cell's
    /// WarnDir.
    /// </summary>
    private const int Capacity = 5;
    private SimpleObjPool warnPool;
    private TimerMap warnTimerMap;
    private BattleMapConfig mapConfig;
    /// <summary>
    /// Live arrows keyed by attacker player id; OnActorAttack adds an entry and OnTimeUp removes
    /// it.
    /// </summary>
    private Dictionary<int, WarnDir> warnMap = new Dictionary<int, WarnDir>();

    public void Initialize(UIWindow window, BattleMapConfig config)
    {
        mapConfig = config;
        Initialize(window);
    }

    protected override bool Init()
    {
        warnPool = GetComponent<SimpleObjPool>();
        warnPool.Init(Capacity, OnCellInit);

        
        warnTimerMap = SmartReferencePool.instance.Fetch<TimerMap>(TimerMap.EResourceType.BattleMapAttackWarn, (int)TimerMap.EType.RealTime);
        warnTimerMap.AutoRemove = true;
        warnTimerMap.OnTimeUp = OnTimeUp;
        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<int>(EventID.Actor_Attack, OnActorAttack);
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<int>(EventID.Actor_Attack, OnActorAttack);
        base.RemoveListener();
    }

    private void OnActorAttack(int playerId)
    {
        var player = CtiPlayerManager.instance.GetPlayer(playerId);
        // Skips unknown players, the host's teammates and players without a transform.
        if (player == null || player.IsHostTeam || player.playerEntity == null || player.playerEntity.cachedTrans == null)
        {
            return;
        }
        Vector3 pos = player.playerEntity.cachedTrans.position;
        // World x and z divided by the land size. The map point is then centerPos plus initSize
        // times this value, the same test as BattleMapBaseSignalMark.IsInLimitRect.
        Vector2 posScale = new Vector2(pos.x / GlobalDefine.SceneLandSize.x, pos.z / GlobalDefine.SceneLandSize.y);
        float x = mapConfig.centerPos.x + mapConfig.initSize.x * posScale.x;
        float y = mapConfig.centerPos.y + mapConfig.initSize.y * posScale.y;
        if (Mathf.Abs(x) <= mapConfig.halfMaskSize.x && Mathf.Abs(y) <= mapConfig.halfMaskSize.y)
        {
            //在小地图中不会显示的不显示
            return;
        }
        WarnDir dir;
        // A repeat attack reuses the player's arrow and calls Start again on its timer.
        if (!warnMap.TryGetValue(playerId, out dir))
        {
            dir = warnPool.FetchComponent<WarnDir>();
            warnMap.Add(playerId, dir);
        }
        dir.SetPos(posScale);
        warnTimerMap.Start(playerId, VisibleTime);
    }

    private void OnTimeUp(int id)
    {
        WarnDir dir;
        if (warnMap.TryGetValue(id, out dir))
        {
            warnPool.Release(dir.gameObject);
            warnMap.Remove(id);
        }
    }

    private object OnCellInit(GameObject go)
    {
        WarnDir dir = go.AddComponent<WarnDir>();
        dir.Initialize(m_window);
        return dir;
    }

    public void UpdateFloat(float deltaTime)
    {
        warnTimerMap.Update(deltaTime);
    }

    /// <summary>
    /// Takes the host's normalised position; does nothing while no arrows are live.
    /// </summary>
    public void UpdatePos(Vector2 hostPosScale)
    {
        if (warnMap.Count<=0)
        {
            return;
        }
        var enumerator = warnMap.GetEnumerator();
        while (enumerator.MoveNext())
        {
            enumerator.Current.Value.UpdateDir(hostPosScale);
        }
        enumerator.Dispose();
    }
}
