/*
 * Shows directional sound icons along a horizontal strip for footsteps, shots, vehicles and
 * grenades that pass per-type filters. Handle takes the source's bearing from the camera's
 * attached target and a distance-based scale. It keeps one pooled SoundCell per source id in
 * playerMap and replaces it only with a signal of higher enum value. A TimerMap, advanced through
 * UpdateFloat, calls OnTimeUp when an id's timer runs out, returning that icon to its pool and
 * nulling its map entry. Update slides every live icon each frame from its cached bearing against
 * the shared DirectionRoolContext.
 */
using Chiji.cache.proxy_model;
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.Util;
using Chiji;
using Google.Protobuf.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleRoolSoundSignalWidget :UIComponent ,IUpdatable
{
    /// <summary>
    /// Each pool is created with this capacity, and each accepted signal gives its icon AppearTime
    /// seconds on the timer.
    /// </summary>
    const int Capacity = 10;
    const float AppearTime = 2.0f;

    enum EWidget {
        Foot,
        Shot,
        Car,
        Grenade
    }

    private TimerMap timerMap;
    private DirectionRoolContext roolContext;
    private Dictionary<int, SoundCell> playerMap = new Dictionary<int, SoundCell>();
    /// <summary>
    /// Indexed by the integer value of ESoundSignalType, because Handle and OnTimeUp use
    /// (int)signalType to pick the pool to fetch from or release to. Each slot must hold the pool
    /// whose factory stamps that same type.
    /// </summary>
    private SimpleObjPool[] pools = new SimpleObjPool[4];

    public void Initialize(UIWindow window, DirectionRoolContext roolContext)
    {
        // CalcPos reads roolContext on every placement, so this overload, not the plain
        // Initialize, must be used to supply it.
        this.roolContext = roolContext;
        this.Initialize(window);
    }

    protected override bool Init()
    {
        GameObjectInventory goInventory = GetComponent<GameObjectInventory>();
        pools[3] = goInventory.GetComponent<SimpleObjPool>((int) EWidget.Foot);
        pools[3].Init(Capacity,OnFootPoolObjInit);

        pools[0] = goInventory.GetComponent<SimpleObjPool>((int)EWidget.Shot);
        pools[0].Init(Capacity, OnShotPoolObjInit);

        pools[2] = goInventory.GetComponent<SimpleObjPool>((int)EWidget.Car);
        pools[2].Init(Capacity, OnVehiclePoolObjInit);

        pools[1] = goInventory.GetComponent<SimpleObjPool>((int)EWidget.Grenade);
        pools[1].Init(Capacity, OnGrenadePoolObjInit);

        // The timer map is fetched from a shared reference pool and released in Close. OnTimeUp
        // frees the icon of whichever id's timer expires.
        this.timerMap = SmartReferencePool.instance.Fetch<TimerMap>((int)ESmartObjId.kESO_PoolIdTimerMap, 4);
        this.timerMap.AutoRemove = true;
        this.timerMap.OnTimeUp = OnTimeUp;
        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<int,float,float>(EventID.BattleSoundSource_Foot, OnReceiveFoot);
        EventManager.instance.RegisterListener<int,float,float>(EventID.BattleSoundSource_Shot, OnReceiveShot);
        EventManager.instance.RegisterListener<int,float,float>(EventID.BattleSoundSource_Car, OnReceiveCar);
        EventManager.instance.RegisterListener<int,Vector3,float,float>(EventID.BattleSoundSource_Grenade, OnReceiveGrenade);
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<int,float,float>(EventID.BattleSoundSource_Foot, OnReceiveFoot);
        EventManager.instance.RemoveListener<int,float,float>(EventID.BattleSoundSource_Shot, OnReceiveShot);
        EventManager.instance.RemoveListener<int,float,float>(EventID.BattleSoundSource_Car, OnReceiveCar);
        EventManager.instance.RemoveListener<int,Vector3,float,float>(EventID.BattleSoundSource_Grenade, OnReceiveGrenade);
    }

    void OnReceiveFoot(int playerId, float maxDist, float volume) 
    {
        if (CanAppear(playerId)) 
        {
            var playerHandle = CtiPlayerManager.instance.GetPlayer(playerId);
            // Footsteps show only when the player's velocity magnitude is above 5, so slow
            // movement makes no icon.
            if(playerHandle.playerEntity.entityActivity.currentVelocity.magnitude > 5.0f){
                Handle(playerId, ESoundSignalType.Foot, playerHandle.playerEntity.cachedTrans.transform.position, maxDist, 1.0f);
            }
        }
    }

    void OnReceiveShot(int playerId, float maxDist, float volume) 
    {
        if (CanAppear(playerId)) 
        {
            var playerHandle = CtiPlayerManager.instance.GetPlayer(playerId);
            Handle(playerId, ESoundSignalType.Shot, playerHandle.playerEntity.cachedTrans.transform.position, maxDist, 1.0f);
        }
    }

    void OnReceiveCar(int vehicleId, float maxDist, float volume) 
    {
        if (CanAppearVehicle(vehicleId))     
        {
            // The vehicle id is looked up through the player manager, and that entity's position
            // is used as the sound source.
            var playerHandle = CtiPlayerManager.instance.GetPlayer(vehicleId);
            Handle(vehicleId, ESoundSignalType.Vehicle, playerHandle.playerEntity.cachedTrans.transform.position, maxDist, 1.0f);
        }
    }

    void OnReceiveGrenade (int playerId, UnityEngine.Vector3 grePos, float maxDist, float volume)
    {
        if (CanAppear(playerId))
        {
            // Grenades use the position carried by the event rather than the thrower's position.
            Handle(playerId, ESoundSignalType.Grenade, grePos, maxDist, 1.0f);
        }
        return;
    }

    public void Handle(int id, ESoundSignalType signalType, Vector3 srcPos, float maxDist, float value)
    {
        float dir = 0;
        float pos =0;
        float scale = 1.0f;
        // Both checks need the camera's attached target, and CalcScale also rejects sources at or
        // beyond 85% of maxDist. On either failure the id's timer is forced out instead of
        // started.
        if (CalcPos(srcPos, out dir, out pos) && CalcScale (srcPos, maxDist, value, out scale))
        {
            SoundCell cell = null;
            // A key whose value is null had its icon released by OnTimeUp, so a new cell is
            // fetched. A current cell of lower enum value is released and replaced. A current cell
            // of higher value keeps priority, and the weaker signal returns without touching the
            // timer. A matching type reuses the cell.
            if (playerMap.TryGetValue(id, out cell)){

                if(cell == null)
                {
                    cell = pools[(int)signalType].FetchComponent<SoundCell>();
                    playerMap[id] = cell;

                }
                else if(cell.signalType < signalType){
                    pools[(int)cell.signalType].Release(cell.gameObject);
                    cell = pools[(int)signalType].FetchComponent<SoundCell>();
                    playerMap[id] = cell;
                }
                else if (cell.signalType != signalType){
                    return;
                }
            }
            else
            {
                cell = pools[(int)signalType].FetchComponent<SoundCell>();
                playerMap.Add(id, cell);
            }

            // The bearing is cached so Update can place the icon again when the context direction
            // changes, without needing the source position.
            cell.cachedDir = dir;
            cell.SetPos(pos);
            cell.SetScale(scale);

            // Each accepted signal starts the id's timer with AppearTime, and OnTimeUp runs when
            // it expires.
            timerMap.Start(id, AppearTime);
        }
        else
        {
            timerMap.ForceTimeOut(id);
        }
    }

    private bool CanAppear (int playerId)
    {
        // A player sound qualifies only for a valid player who is in the aoi list, is not one of
        // the host's team members, and whose entity actionVolume is at least 1.
        return CtiUtility.IsPlayerValid(playerId)               &&
            ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().aoi.Contains(playerId)              && 
            !ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers.Contains(playerId)    &&
            CtiPlayerManager.instance.GetPlayer(playerId).playerEntity.actionVolume >= 1.0f 
            ;
    }

    private bool CanAppearVehicle(int vehicleId)
    {
        var vehicle = CtiPlayerManager.instance.GetPlayer(vehicleId);
        if(vehicle != null && vehicle.playerEntity != null && vehicle.playerEntity.cachedTrans != null &&
            ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().aoi.Contains(vehicleId)){
            RepeatedField<int> members = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers;     
            // The vehicle is rejected when any valid teammate's activity has an action pointer
            // whose owner id equals the vehicle id.
            for (int i = 0; i < members.Count; i++) {
                CtiPlayerHandle vehiclePlayer = CtiPlayerManager.instance.GetPlayer(members[i]);
                if (CtiUtility.IsPlayerValid(vehiclePlayer)) {
                    CtiAbstractActivity activity = vehiclePlayer.playerEntity.entityActivity as CtiAbstractActivity;
                    if (activity != null && activity.ActionPointer() != null && activity.ActionPointer().Owner.miID == vehicleId) {
                        return false;
                    }
                }
            }
            return true;
        }

        return false;
    }

    private bool CalcPos(Vector3 tarPos,out float dir, out float pos)
    {
        dir = 0;
        pos = 0;
        if (CameraSystem.instance.IsBattleCameraValid() && CameraSystem.instance.battleCamera.AttachedTarget != null)
        {
            Transform sourceTrans = CameraSystem.instance.battleCamera.AttachedTarget.transform;
            Vector3 delta = tarPos - sourceTrans.position;
            // The bearing is the yaw, in degrees, of the direction from the attached target to the
            // source.
            dir = Quaternion.LookRotation(delta).eulerAngles.y;

            pos = CalcPos(dir);

            return true;
        }
        return false;
    }

    private float CalcPos(float dir)
    {
        // Angles within 90 degrees of the context direction map across the middle strip, and the
        // rest spread outward into the side strips. With midWidth 200 and sideWidth 100, d = 45
        // gives (0.75 - 0.5) * 200 = 50, d = 135 gives 0.5 * 100 + 100 = 150, and d = -135 gives
        // -150.
        float d = dir - roolContext.dir;
        d = AngleUtility.RestrictInnerAngle(d);

        if (Mathf.Abs(d) < 90) {
            return  (Mathf.InverseLerp(-90, 90, d) - 0.5f) * roolContext.midWidth;
        }

        float sign = d > 0 ? 1f : -1f;
        return  sign * (Mathf.InverseLerp(90, 180, Mathf.Abs(d)) * roolContext.sideWidth + roolContext.midWidth / 2f);
    }

    private bool CalcScale(Vector3 tarPos, float maxDist, float volum, out float scale)
    {
        // A maxDist near zero is treated as 1, so the divisions below never divide by zero.
        if (Mathf.Abs(maxDist) < 0.001f) maxDist = 1f;
        scale = 1;
        if (CameraSystem.instance.IsBattleCameraValid() && CameraSystem.instance.battleCamera.AttachedTarget != null)
        {
            Vector3 sourcePos = CameraSystem.instance.battleCamera.AttachedTarget.transform.position;
            float dist = (tarPos - sourcePos).magnitude;
            // The ratio dist / maxDist is taken first and then multiplied by 0.85. With maxDist
            // 100 and value 1: dist 0 gives scale 1, dist 50 gives ((1 - 0.425) * 2 + 1) / 3,
            // about 0.717, and dist 84 gives about 0.52. At 85 or more the sound is rejected.
            if (dist < maxDist * 0.85f) {
                scale = (((1 - dist / maxDist * 0.85f) * volum )* 2 + 1 )/ 3;
                return true;
            }
        }
        return false;
    }

    void Update()
    {
        // Runs every frame so icons follow changes in roolContext.dir. Null entries are ids whose
        // icon has already timed out.
        var enumerator = playerMap.GetEnumerator();
        while (enumerator.MoveNext())
        {
            SoundCell cell = enumerator.Current.Value;
            if (cell != null){
                cell.SetPos(CalcPos(cell.cachedDir));
            }
        }
    }

    /// <summary>
    /// Each factory adds a SoundCell, caches its first child as the icon and stamps the pool's
    /// signal type, which Handle and OnTimeUp later read to choose the pool.
    /// </summary>
    public object OnFootPoolObjInit(GameObject go)
    {
        var sound = go.AddComponent<SoundCell>();
        sound.Init();
        sound.signalType = ESoundSignalType.Foot;
        return sound;
    }

    public object OnShotPoolObjInit(GameObject go)
    {
        var sound = go.AddComponent<SoundCell>();
        sound.Init();
        sound.signalType = ESoundSignalType.Shot;
        return sound;
    }

    public object OnVehiclePoolObjInit(GameObject go)
    {
        var sound = go.AddComponent<SoundCell>();
        sound.Init();
        sound.signalType = ESoundSignalType.Vehicle;
        return sound;
    }

    public object OnGrenadePoolObjInit(GameObject go)
    {
        var cell = go.AddComponent<SoundCell>();
        cell.Init();
        cell.signalType = ESoundSignalType.Grenade;
        return cell;
    }

    void OnTimeUp (int id)
    {
        SoundCell preCell;
        // The key is kept with a null value rather than removed, which tells Handle to fetch a
        // fresh cell for that id next time.
        if (playerMap.TryGetValue(id, out preCell)) {
            if (preCell != null) {
                pools[(int)preCell.signalType].Release(preCell.gameObject);
                playerMap[id] = null;
            }
        }
    }

    public void UpdateFloat (float deltaTime)
    {
        // Timers advance only through this callback, so icons expire only as time is fed in here.
        timerMap.Update(deltaTime);
    }

    public override void Close ()
    {
       timerMap.Release();
       base.Close();
    }

    /// <summary>
    /// One pooled icon: its root moves along x to show direction, and its first child is scaled in
    /// x and y to show loudness.
    /// </summary>
    class SoundCell : MonoBehaviour
    {
        public float cachedDir;
        public ESoundSignalType signalType;
        Transform iconTrans;

        public void Init ()
        {
            iconTrans = transform.GetChild(0);
        }

        public void SetPos(float pos)
        {
            transform.localPosition = new Vector3(pos, 0, 0);
        }

        public void SetScale (float scale)
        {
            iconTrans.localScale = new Vector3(scale, scale,1);
        }

    }
}
