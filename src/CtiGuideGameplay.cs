/*
 * Runs a scripted local tutorial match. It works through an ordered list of guide entries, grouped
 * into batches, and plays one batch at a time. Entering the game builds the list, prespawns items,
 * sets server rules and subscribes to events. Battle start plays the first batch. Each later batch
 * starts through OnGuideToNext, when a guide event, an area trigger, a big-map toggle, a door
 * update or a per-step trigger condition fires. Each advance removes the previous batch's triggers
 * and input collector, then HandleGatherInfo applies the new entries by broadcasting UI events,
 * spawning things, or setting fields that Update reads.
 */
using UnityEngine;
using System;
using SA.Common.Pattern;
using SA.Common;
using Chiji.Gameplay;
using Chiji.Gameplay.Utilities;
using System.Collections.Generic;
using Chiji.Game.Weapon;
using Chiji.Game.Player;
using Chiji.Game.Data;
using Chiji.Util;
using io.dranonix.chiji.fbs;
using Chiji.Gameplay.UI;

public class CtiGuideGameplay : CtiBaseLocalGameplay
{
    /// <summary>
    /// Kinds of guide entry; HandleGatherInfo switches on this to decide what an entry's guideId
    /// means (text id, area id, joystick bitmask, road piece index and so on).
    /// </summary>
    enum EGuideType
    {
        Text,
        Panel,
        MoveArea,
        MoveCamera,
        MoveTrigger,
        OpenDoor,
        Arrow,
        SpawnTarget,
        LockTarget,
        PoisonArea,
        PoisonCircle,
        PoisonNotify,
        Damaged,
        StartShringk,
        Mask,
        EnableJoystick,
        DirTarget,
        AddParticle,
        Free,
        ClearInput,
        GuideRoad,
    }

    /// <summary>
    /// One entry of the tutorial script: a step number, an action kind with its numeric argument,
    /// an optional trigger and start callback, and whether the following entry belongs to the same
    /// batch.
    /// </summary>
    class GuideInfo
    {
        /// <summary>
        /// Set only by the constructor that takes a trigger context; when true, HandleGatherInfo
        /// registers ctx so the batch can end once its condition holds.
        /// </summary>
        public bool hasTrigger;
        public CtiTriggerContext ctx;
        /// <summary>
        /// When true, OnGuideToNext keeps applying the next list entry in the same call, so a batch
        /// runs from its first entry up to and including the first entry with this false.
        /// </summary>
        public bool gatherNext;
        public EGuideType guideType;
        public int guideId;
        /// <summary>
        /// Runs before the guideType action, which lets a callback prepare state (collector,
        /// recorded HP, current target) that the step's trigger condition reads.
        /// </summary>
        public Action OnStart;
        /// <summary>
        /// Step number broadcast to tutorial listeners; OnGuideToNext and OnGuideReturn read it
        /// only from the first entry of a batch.
        /// </summary>
        public int index;

        public GuideInfo(int index, CtiTriggerContext ctx, EGuideType guideType, int guideId, Action OnStart, bool gatherNext = false)
        {
            this.index = index;
            hasTrigger = true;
            this.ctx = ctx;
            this.guideType = guideType;
            this.guideId = guideId;
            this.gatherNext = gatherNext;
            this.OnStart = OnStart;
        }

        /// <summary>
        /// Trigger-less entry: ctx stays null and hasTrigger false, so the batch advances only
        /// through outside events such as GuideToNext, area entry or a door update.
        /// </summary>
        public GuideInfo(int index, EGuideType guideType, int guideId, Action OnStart, bool gatherNext = false)
        {
            this.index = index;
            hasTrigger = false;
            this.guideType = guideType;
            this.guideId = guideId;
            this.gatherNext = gatherNext;
            this.OnStart = OnStart;
        }
    }

    /// <summary>
    /// Seconds between the scripted shots that Update fires at the host while startAttack is set.
    /// </summary>
    const float attackInterval = 1f;

    /// <summary>
    /// Tutorial script built on entering the game; index is the position of the next entry to play
    /// and is only ever increased.
    /// </summary>
    List<GuideInfo> infoList;
    int index;
    /// <summary>
    /// Holds the first entry's gatherNext while a batch is applied; the Text case passes its
    /// negation on, so only a Text entry that opens a batch is broadcast with true.
    /// </summary>
    bool inGather;

    /// <summary>
    /// Object spawned or found by the latest MoveTrigger, MoveCamera, SpawnTarget or LockTarget
    /// entry; camera conditions aim at it and OnTriggerFinished clears it.
    /// </summary>
    GameObject curTarget;
    /// <summary>
    /// Copied from curTarget by a DirTarget entry and broadcast every frame by Update, so a
    /// DirTarget must come after the entry that sets curTarget in the same batch.
    /// </summary>
    GameObject dirTarget;
    CtiColliderCollector _collector;
    CtiColliderCollector collector
    {
        // Looks up the component on the host player's transform lazily and caches it once found;
        // it stays null until the player manager and host player are valid, so every caller checks
        // for null.
        get
        {
            if(_collector == null && Singleton<CtiPlayerManager>.HasInstance() && CtiUtility.IsHostPlayerValid())
            {
                _collector = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.cachedTrans.GetComponent<CtiColliderCollector>();
            }
            return _collector;
        }
    }
    /// <summary>
    /// Host HP stored by RecordHp when the heal step starts, compared by IsHpRecover.
    /// </summary>
    int preHp;
    /// <summary>
    /// Marker effect created once and reparented onto each new curTarget by AddParticle entries.
    /// </summary>
    GameObject targetParticle;
    /// <summary>
    /// Set by a Damaged entry; curTime starts at 0, so the first shot fires on the first Update
    /// after that and then every attackInterval.
    /// </summary>
    bool startAttack;
    float curTime;
    /// <summary>
    /// Handles returned by AddTrigger for the current batch; OnGuideToNext removes them all before
    /// starting the next batch.
    /// </summary>
    List<int> activeHandlerList = new List<int>();
    /// <summary>
    /// True when the saved guide progress is 0; only then are the tutorial step and exit-step
    /// events broadcast.
    /// </summary>
    bool isFirstTimeGuide;
    /// <summary>
    /// Set by the Free entry; after that, door updates and big-map toggles no longer advance the
    /// tutorial.
    /// </summary>
    bool isFree;
    /// <summary>
    /// Armed by OnDoorStart so that only the first qualifying door update after it advances the
    /// guide.
    /// </summary>
    bool checkOpenDoor;
    /// <summary>
    /// Road pieces under the scene object named GuideRoad; a GuideRoad entry shows the piece at its
    /// guideId and hides the rest.
    /// </summary>
    GameObjectInventory guideRoadInventory;

    public CtiGuideGameplay()
        : base()
    {
    }

    protected override void OnCustomEnterGame(CtiLocalGameplayContext ctx)
    {
        // Each group below is one batch: entries chained by gatherNext true and closed by one with
        // false. Example: the step 4 batch shows text 40, disables all eight joysticks (mask 0),
        // hides every road piece (-1), shows arrow 10 and applies mask 96. Batches built with a
        // CtiTriggerContext advance once their condition holds; for instance the step 8 batch ends
        // when IsItemEmpty finds no item left on the ground.
        infoList = new List<GuideInfo>()
        {
            new GuideInfo(4, EGuideType.Text, 40, null, true),
            new GuideInfo(4, EGuideType.EnableJoystick, 0, null, true),
            new GuideInfo(4, EGuideType.GuideRoad, -1, null, true),
            new GuideInfo(4, EGuideType.Arrow, 10, null, true),
            new GuideInfo(4, EGuideType.Mask, 96, null, false),

            new GuideInfo(5, EGuideType.MoveTrigger, 1000, null, true),
            new GuideInfo(5, EGuideType.GuideRoad, 0, null, true),
            new GuideInfo(5, EGuideType.DirTarget, 0, null, true),
            new GuideInfo(5, EGuideType.MoveArea, 1, null, true),
            new GuideInfo(5, EGuideType.EnableJoystick, 1, null, true),

            new GuideInfo(5, EGuideType.Text, 50, null, true),
            new GuideInfo(5, EGuideType.Arrow, 0, null, false),

            new GuideInfo(6, EGuideType.OpenDoor, 0, OnDoorStart, true),
            new GuideInfo(6, EGuideType.GuideRoad, -1, null, true),
            new GuideInfo(6, EGuideType.MoveArea, 0, null, true),
            new GuideInfo(6, EGuideType.ClearInput, 0, null, true),
            new GuideInfo(6, EGuideType.EnableJoystick, 2, null, true),
            new GuideInfo(6, EGuideType.Arrow, 1, null, false),

            new GuideInfo(7, EGuideType.MoveTrigger, 1001, null, true),
            new GuideInfo(7, EGuideType.GuideRoad, 1, null, true),
            new GuideInfo(7, EGuideType.MoveArea, 1, null, true),
            new GuideInfo(7, EGuideType.EnableJoystick, 3, null, true),
            new GuideInfo(7, EGuideType.Arrow, 0, null, false),

            new GuideInfo(8, new CtiTriggerContext(0, CtiTriggerContext.ETriggerMode.E_TM_ONCE, 0, 0, IsItemEmpty, OnTriggerFinished),
                EGuideType.Arrow, 2, OnPickStart, true),
            new GuideInfo(8, EGuideType.MoveArea, 0, null, true),
            new GuideInfo(8, EGuideType.GuideRoad, -1, null, true),
            new GuideInfo(8, EGuideType.Mask, 32, null, true),
            new GuideInfo(8, EGuideType.ClearInput, 0, null, true),
            new GuideInfo(8, EGuideType.EnableJoystick, 0, null, false),

            new GuideInfo(9, new CtiTriggerContext(0, CtiTriggerContext.ETriggerMode.E_TM_ONCE, 0, 0, IsCameraMove, OnTriggerFinished),
                EGuideType.MoveCamera, 1002, null, true),
            new GuideInfo(9, EGuideType.GuideRoad, 2, null, true),
            new GuideInfo(9, EGuideType.EnableJoystick, 2, null, true),
            new GuideInfo(9, EGuideType.Mask, 96, null, true),
            new GuideInfo(9, EGuideType.Arrow, 3, null, true),
            new GuideInfo(9, EGuideType.MoveArea, 2, null, false),

            new GuideInfo(10, EGuideType.MoveArea, 3, null, true),
            new GuideInfo(10, EGuideType.Arrow, 9, null, true),
            new GuideInfo(10, EGuideType.EnableJoystick, 3, null, false),

            new GuideInfo(11, EGuideType.SpawnTarget, 1401, null, true),
            new GuideInfo(11, EGuideType.AddParticle, 0, null, true),
            new GuideInfo(11, EGuideType.Arrow, 13, null, true),
            new GuideInfo(11, EGuideType.MoveArea, 2, null, true),
            new GuideInfo(11, EGuideType.GuideRoad, -1, null, true),
            new GuideInfo(11, EGuideType.ClearInput, 0, null, true),
            new GuideInfo(11, new CtiTriggerContext(0, CtiTriggerContext.ETriggerMode.E_TM_ONCE, 0, 0, IsCameraToTarget2, OnTriggerFinished),
                EGuideType.LockTarget, 0, null, true),
            new GuideInfo(11, EGuideType.EnableJoystick, 2, null, false),

            new GuideInfo(12, new CtiTriggerContext(0, CtiTriggerContext.ETriggerMode.E_TM_ONCE, 0, 0, IsTargetDestroyed, OnTriggerFinished),
                EGuideType.Arrow, 4, SearchEnemy, true),
            new GuideInfo(12, EGuideType.ClearInput, 0, null, true),
            new GuideInfo(12, EGuideType.MoveArea, 0, null, true),
            new GuideInfo(12, EGuideType.EnableJoystick, 4, null, true),
            new GuideInfo(12, EGuideType.Mask, 100, null, false),

            new GuideInfo(13, EGuideType.SpawnTarget, 1402, null, true),
            new GuideInfo(13, EGuideType.AddParticle, 0, null, true),
            new GuideInfo(13, EGuideType.ClearInput, 0, null, true),
            new GuideInfo(13, EGuideType.Mask, 96, null, true),
            new GuideInfo(13, EGuideType.EnableJoystick, 2, null, true),
            new GuideInfo(13, EGuideType.MoveArea, 2, null, true),
            new GuideInfo(13, EGuideType.Arrow, 13, null, true),
            new GuideInfo(13, new CtiTriggerContext(0, CtiTriggerContext.ETriggerMode.E_TM_ONCE, 0, 0, IsCameraToTarget2, OnTriggerFinished),
                EGuideType.LockTarget, 0, null, true),
            new GuideInfo(13, EGuideType.Damaged, ((bool)true).ToInt(), null, false),

            new GuideInfo(14, new CtiTriggerContext(0, CtiTriggerContext.ETriggerMode.E_TM_ONCE, 0, 0, IsTargetDestroyed, OnTriggerFinished),
                EGuideType.Arrow, 4, SearchEnemy, true),
            new GuideInfo(14, EGuideType.MoveArea, 0, null, true),
            new GuideInfo(14, EGuideType.ClearInput, 0, null, true),
            new GuideInfo(14, EGuideType.EnableJoystick, 4, null, true),
            new GuideInfo(14, EGuideType.Mask, 110, null, false),

            new GuideInfo(15, EGuideType.MoveTrigger, 1003, null, true),
            new GuideInfo(15, EGuideType.DirTarget, 0, null, true),
            new GuideInfo(15, EGuideType.Arrow, 0, null, true),
            new GuideInfo(15, EGuideType.GuideRoad, 3, null, true),
            new GuideInfo(15, EGuideType.Mask, 96, null, true),
            new GuideInfo(15, EGuideType.MoveArea, 1, null, true),
            new GuideInfo(14, EGuideType.ClearInput, 0, null, true),
            new GuideInfo(15, EGuideType.EnableJoystick, 3, null, false),

            new GuideInfo(16, new CtiTriggerContext(0, CtiTriggerContext.ETriggerMode.E_TM_ONCE, 0, 0, IsItemEmpty, OnTriggerFinished),
                EGuideType.Arrow, 12, OnPickStart, true),
            new GuideInfo(16, EGuideType.GuideRoad, -1, null, true),
            new GuideInfo(16, EGuideType.Mask, 32, null, true),
            new GuideInfo(16, EGuideType.ClearInput, 0, null, true),
            new GuideInfo(16, EGuideType.MoveArea, 0, null, true),
            new GuideInfo(16, EGuideType.EnableJoystick, 0, null, false),

            new GuideInfo(17, new CtiTriggerContext(0, CtiTriggerContext.ETriggerMode.E_TM_ONCE, 0, 0, IsHpRecover, OnTriggerFinished),
                EGuideType.Arrow, 5, RecordHp, true),
            new GuideInfo(17, EGuideType.Mask, 80, null, false),

            new GuideInfo(18, EGuideType.PoisonArea, 1600, null, true),
            new GuideInfo(18, EGuideType.Arrow, 6, null, true),
            new GuideInfo(18, EGuideType.Mask, 97, null, true),
            new GuideInfo(18, EGuideType.Text, 180, null, false),

            new GuideInfo(19, EGuideType.Text, 190, null, true),
            new GuideInfo(19, EGuideType.Mask, 96, null, false),

            new GuideInfo(20, EGuideType.Text, 200, null, true),
            new GuideInfo(20, EGuideType.Arrow, 7, null, false),

            new GuideInfo(21, EGuideType.Text, 210, null, true),
            new GuideInfo(21, EGuideType.PoisonCircle, 0, null, false),

            new GuideInfo(22, EGuideType.Text, 220, null, true),
            new GuideInfo(22, EGuideType.PoisonCircle, 1, null, false),

            new GuideInfo(23, EGuideType.Arrow, 8, null, true),
            new GuideInfo(23, EGuideType.Mask, 97, null, true),
            new GuideInfo(23, EGuideType.Text, 230, null, false),

            new GuideInfo(24, EGuideType.Text, 240, null, true),

            new GuideInfo(24, EGuideType.PoisonNotify, 16024, null, true),
            new GuideInfo(24, EGuideType.EnableJoystick, 3, null, true),
            new GuideInfo(24, EGuideType.StartShringk, 0, null, true),
            new GuideInfo(24, EGuideType.Mask, 96, null, false),

            new GuideInfo(25, EGuideType.MoveTrigger, 1004, null, true),
            new GuideInfo(25, EGuideType.GuideRoad, 4, null, true),
            new GuideInfo(25, EGuideType.DirTarget, 0, null, true),
            new GuideInfo(25, EGuideType.Mask, 127, null, true),
            new GuideInfo(25, EGuideType.Free, 0, null, false),

            new GuideInfo(26, EGuideType.Text, 260, null, true),
            new GuideInfo(26, EGuideType.ClearInput, 0, null, true),
            new GuideInfo(26, EGuideType.EnableJoystick, 0, null, true),
            new GuideInfo(26, EGuideType.GuideRoad, -1, null, false),
            new GuideInfo(27, EGuideType.Panel, 0, null, true),
            new GuideInfo(27, EGuideType.Arrow, 10, null, false),
            new GuideInfo(28, EGuideType.Panel, 1, null, false)
        };

        // Asks the dedicated server to place every entry of the spawn item table at its stored
        // position, so the pickup steps have items to collect.
        if(m_spawnItemTable.Count > 0)
        {
            Dictionary<int, TResSpawnItem>.Enumerator itemIt = m_spawnItemTable.GetEnumerator();
            while(itemIt.MoveNext())
            {
                    Vector3 center = new Vector3(itemIt.Current.Value.Pos.Value.X, itemIt.Current.Value.Pos.Value.Y, itemIt.Current.Value.Pos.Value.Z);
                    m_dedicateServer.PrespawnItems(itemIt.Current.Value.Id, itemIt.Current.Value.Count, center);
            }
        }

        // Read before OnBattleStart writes progress 1, so only a run that starts from progress 0
        // counts as a first-time guide.
        isFirstTimeGuide = Singleton<SettingManager>.instance.GetEnum(ESettingType.GuideProgress) == 0;

        // Tutorial rules for the local server: the host cannot die and has unlimited bullets,
        // which keeps the scripted shooting in the Damaged step and the target steps from ending
        // the match.
        m_dedicateServer.g_playerCanDie = false;
        m_dedicateServer.g_unlimitedBullet = true;

        m_dedicateServer.g_fightMode = Io.Dranonix.ChijiProtocol.Pb.FightMode.NewbieGuide;

        // These listeners drive the guide forward; LeaveGame removes the same six, and they must
        // stay paired so a later match does not receive stale callbacks.
        Singleton<EventManager>.instance.RegisterListener(EventID.GuideToNext, OnGuideToNext);
        Singleton<EventManager>.instance.RegisterListener(EventID.Battle_Start, OnBattleStart);
        Singleton<EventManager>.instance.RegisterListener(EventID.Enter_AreaTrigger, OnEnterTrigger);
        Singleton<EventManager>.instance.RegisterListener(EventID.BattleMap_BigMap_Open, OnBigMapOpened);
        Singleton<EventManager>.instance.RegisterListener(EventID.BattleMap_BigMap_Close, OnBigMapClosed);
        Singleton<EventManager>.instance.RegisterListener(EventID.GuideReturn, OnGuideReturn);


        // Subscribes to updates from this proxy model handler so OnReceiveDoor can see door state
        // changes; LeaveGame unsubscribes it.
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22065].BubbleEventHandler += OnReceiveDoor;
    }

    public override void LeaveGame()
    {
        // Base cleanup runs first, then the subscriptions made in OnCustomEnterGame are removed in
        // the same order.
        base.LeaveGame();

        Singleton<EventManager>.instance.RemoveListener(EventID.GuideToNext, OnGuideToNext);
        Singleton<EventManager>.instance.RemoveListener(EventID.Battle_Start, OnBattleStart);
        Singleton<EventManager>.instance.RemoveListener(EventID.Enter_AreaTrigger, OnEnterTrigger);
        Singleton<EventManager>.instance.RemoveListener(EventID.BattleMap_BigMap_Open, OnBigMapOpened);
        Singleton<EventManager>.instance.RemoveListener(EventID.BattleMap_BigMap_Close, OnBigMapClosed);
        Singleton<EventManager>.instance.RemoveListener(EventID.GuideReturn, OnGuideReturn);

        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22065].BubbleEventHandler -= OnReceiveDoor;
    }

    /// <summary>
    /// Advances the guide when the fight scene reports a door update during a door step. It reads
    /// the first changed cursor as the door index and accepts only an Update-type change that
    /// leaves that door nonzero. checkOpenDoor is then cleared, so later door updates are ignored
    /// until another OnDoorStart.
    /// </summary>
    void OnReceiveDoor(Chiji.Network.ProxyModelUpdateEvent bubbleEvent)
    {
        //active door
        if(!isFree && checkOpenDoor)
        {
            int index = bubbleEvent.curs[0];
            if (bubbleEvent.updateWay == Io.Dranonix.CommonProtocol.Pb.PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update &&
                Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().doors[index] != 0)
            {
                OnGuideToNext();
                checkOpenDoor = false;
            }
        }
    }

    /// <summary>
    /// Broadcasts the exit-step event using the step number of the entry at index, which is the
    /// first entry of the batch not yet played; nothing is sent once the list is finished.
    /// </summary>
    void OnGuideReturn()
    {
        if (isFirstTimeGuide)
        {
            if (index >= infoList.Count)
            {
                return;
            }
            var info = infoList[index];
            Singleton<EventManager>.instance.BroadCast(EventID.EVT_TUTORIAL_EXIT_STEP, info.index);
        }
    }

    /// <summary>
    /// Any area-trigger entry event advances, without checking isFree, so a trigger spawned by
    /// MoveTrigger ends its batch when the player reaches it.
    /// </summary>
    void OnEnterTrigger()
    {
        OnGuideToNext();
    }

    /// <summary>
    /// Opening or closing the big map each advances one batch until the Free entry has run.
    /// </summary>
    void OnBigMapOpened(UIEvent e)
    {
        if (!isFree)
        {
            OnGuideToNext();
        }
    }

    void OnBigMapClosed(UIEvent e)
    {
        if (!isFree)
        {
            OnGuideToNext();
        }
    }

    /// <summary>
    /// Sets up the scene once the battle starts. It finds the road pieces, marks guide progress as
    /// started on a first run and places a guide block prefab at the origin with no rotation and
    /// unit scale. It then plays the first batch. guideRoadInventory must be set here before the
    /// first GuideRoad entry runs, or those entries do nothing.
    /// </summary>
    void OnBattleStart()
    {
        GameObject block = Singleton<ResourceManager>.instance.GetPrefab("Exporter/Common/other/GuideBlock", false);
        GameObject guideRoad = GameObject.Find("GuideRoad");
        if(guideRoad != null)
        {
            guideRoadInventory = guideRoad.GetComponent<GameObjectInventory>();
        }
        if(isFirstTimeGuide)
        {
            Singleton<SettingManager>.instance.SetEnum(ESettingType.GuideProgress, 1);
        }
        GameObject stuff3 = GameObject.Instantiate(block);
        stuff3.transform.position = Vector3.zero;
        stuff3.transform.eulerAngles = Vector3.zero;
        stuff3.transform.localScale = Vector3.one;
        OnGuideToNext();
    }

    /// <summary>
    /// Ends the current batch and plays the next one. Old triggers are removed and the collector is
    /// switched off first, so a batch that needs them (OnDoorStart, OnPickStart, Free) turns them
    /// back on itself. GuideReset is broadcast even when the list is finished.
    /// </summary>
    void OnGuideToNext()
    {
        //remove trigger
        for(int i=0;i< activeHandlerList.Count; i++)
        {
            RemoveTrigger(activeHandlerList[i]);
        }
        activeHandlerList.Clear();

        if(collector != null)
        {
            collector.IsActive = false;
        }
        
        inGather = false;

        Singleton<EventManager>.instance.BroadCast(EventID.GuideReset);
        if(index >= infoList.Count)
        {
            return;
        }
        var info = infoList[index];
        if (isFirstTimeGuide)
        {
            // The step number is taken from the batch's first entry only.
            Singleton<EventManager>.instance.BroadCast(EventID.EVT_TUTORIAL_STEP, info.index);
        }
        HandleGatherInfo(info);
        // Assigned after the first entry has run, so a Text entry that opens a batch sees inGather
        // false, while later entries in a gathered batch see true.
        inGather = info.gatherNext;
        //gather
        while(info != null && info.gatherNext)
        {
            index++;
            info = infoList[index];
            HandleGatherInfo(info);
        }

        // Leaves index on the first entry of the next batch.
        index++;
    }

    /// <summary>
    /// True when the horizontal angle (yaw) toward curTarget and the camera's yaw differ by less
    /// than 2 degrees; it compares raw euler Y values. Example: 90 against 91.5 passes.
    /// </summary>
    bool IsCameraToTargetY (params object[] args)
    {
        if(Singleton<CameraSystem>.HasInstance() && Singleton<CameraSystem>.instance.battleCamera != null
            && curTarget != null)
        {
            Vector3 dir = curTarget.transform.position - Singleton<CameraSystem>.instance.battleCamera.transform.position;
            return
                Mathf.Abs(Quaternion.LookRotation(dir).eulerAngles.y - Singleton<CameraSystem>.instance.battleCamera.transform.eulerAngles.y) < 2f;
        }
        return false;
    }

    /// <summary>
    /// Same yaw comparison as IsCameraToTargetY with a wider 20 degree tolerance.
    /// </summary>
    bool IsCameraToTargetY2(params object[] args)
    {
        if (Singleton<CameraSystem>.HasInstance() && Singleton<CameraSystem>.instance.battleCamera != null
            && curTarget != null)
        {
            Vector3 dir = curTarget.transform.position - Singleton<CameraSystem>.instance.battleCamera.transform.position;
            return
                Mathf.Abs(Quaternion.LookRotation(dir).eulerAngles.y - Singleton<CameraSystem>.instance.battleCamera.transform.eulerAngles.y) < 20f;
        }
        return false;
    }

    /// <summary>
    /// Dividing the dot product by the direction's length gives the cosine of the angle between the
    /// camera's forward and the target, because forward is a unit vector. Above 0.999 means within
    /// about 2.6 degrees.
    /// </summary>
    bool IsCameraToTarget(params object[] args)
    {
        if (Singleton<CameraSystem>.HasInstance() && Singleton<CameraSystem>.instance.battleCamera != null
            && curTarget != null)
        {
            Vector3 dir = curTarget.transform.position - Singleton<CameraSystem>.instance.battleCamera.transform.position;
            float dot = Vector3.Dot(dir, Singleton<CameraSystem>.instance.battleCamera.transform.forward) / dir.magnitude;
            return dot > 0.999f;
        }
        return false;
    }

    /// <summary>
    /// Like IsCameraToTarget, but aims 1.4 units above the target's origin; the lock-target steps
    /// use it to end once the camera points at that raised spot.
    /// </summary>
    bool IsCameraToTarget2(params object[] args)
    {
        if (Singleton<CameraSystem>.HasInstance() && Singleton<CameraSystem>.instance.battleCamera != null
            && curTarget != null)
        {
            Vector3 dir = (curTarget.transform.position + new Vector3(0, 1.4f, 0)) - Singleton<CameraSystem>.instance.battleCamera.transform.position;
            float dot = Vector3.Dot(dir, Singleton<CameraSystem>.instance.battleCamera.transform.forward) / dir.magnitude;
            return dot > 0.999f;
        }
        return false;
    }

    /// <summary>
    /// Condition for the camera step: holds while the battle camera reports it is being controlled,
    /// so the step ends as soon as the player moves the camera.
    /// </summary>
    bool IsCameraMove(params object[] args)
    {
        if (Singleton<CameraSystem>.HasInstance() && Singleton<CameraSystem>.instance.battleCamera != null)
        {
            return Singleton<CameraSystem>.instance.battleCamera.IsControlling;
        }
        return false;
    }

    /// <summary>
    /// Start callback of the door step: arms OnReceiveDoor and turns the collector back on after
    /// OnGuideToNext switched it off.
    /// </summary>
    void OnDoorStart()
    {
        checkOpenDoor = true;
        if (collector != null)
        {
            collector.IsActive = true;
        }
    }

    /// <summary>
    /// Start callback of the pickup steps; turns the collector back on so items can be collected
    /// while IsItemEmpty is polled.
    /// </summary>
    void OnPickStart()
    {
        if (collector != null)
        {
            collector.IsActive = true;
        }
    }

    /// <summary>
    /// Start callback of the heal step; stores the current HP as the baseline for IsHpRecover and
    /// leaves preHp unchanged if the host is not valid.
    /// </summary>
    void RecordHp()
    {
        if(CtiUtility.IsHostPlayerValid())
        {
            preHp = (Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.entityData as CtiPlayerData).Hp;
        }
    }

    /// <summary>
    /// Sets curTarget to the first player returned by GetPlayers(5) if it is valid; otherwise
    /// curTarget keeps its previous value.
    /// </summary>
    void SearchEnemy()
    {
        var enemys = Singleton<CtiPlayerManager>.instance.GetPlayers(5);
        if(enemys.Length > 0 && CtiUtility.IsPlayerValid(enemys[0]))
        {
            curTarget = enemys[0].playerEntity.cachedTrans.gameObject;
        }
    }

    /// <summary>
    /// Counts items whose state is on the ground and is true only when there are none, meaning
    /// every prespawned item has left the ground. An empty map also gives true.
    /// </summary>
    bool IsItemEmpty(params object[] args)
    {
        int emptyCount = 0;
        var it = Singleton<ItemDataManager>.instance.mItemEntityMap.GetEnumerator();
        while(it.MoveNext())
        {
            if(it.Current.Value.meState == ItemEntity.E_STATE.E_ONGROUND)
            {
                emptyCount++;
            }
        }
        it.Dispose();

        return emptyCount == 0;
    }

    /// <summary>
    /// True when the host's current weapon has a positive clip count; false when there is no host
    /// or weapon.
    /// </summary>
    bool IsFullAmmo(params object[] args)
    {
        if(Singleton<CtiPlayerManager>.HasInstance() && CtiUtility.IsHostPlayerValid())
        {
            CtiBaseCombatWeapon weapon = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.WeaponModule.GetCurrentWeapon();
            if(weapon != null)
            {
                return weapon.GetClip1() > 0;
            }
        }
        return false;
    }

    /// <summary>
    /// Condition for the shooting steps: true once GetPlayers(5) returns no players.
    /// </summary>
    bool IsTargetDestroyed(params object[] args)
    {
        var enemys = Singleton<CtiPlayerManager>.instance.GetPlayers(5);
        return enemys.Length == 0;
    }

    /// <summary>
    /// True once the host's HP is above the value RecordHp stored; a host that is not valid never
    /// satisfies it.
    /// </summary>
    bool IsHpRecover(params object[] args)
    {
        if(CtiUtility.IsHostPlayerValid())
        {
            return (Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.entityData as CtiPlayerData).Hp > preHp;
        }
        return false;
    }

    /// <summary>
    /// Completion callback of every scripted trigger: clears curTarget so the next batch starts
    /// without the old target, then advances.
    /// </summary>
    void OnTriggerFinished(params object[] args)
    {
        curTarget = null;
        OnGuideToNext();
    }

    /// <summary>
    /// Variant of OnTriggerFinished that also destroys curTarget at once before advancing.
    /// </summary>
    void OnTriggerFinishedDistroy(params object[] args)
    {
        GameObject.DestroyImmediate(curTarget);
        curTarget = null;
        OnGuideToNext();
    }

    /// <summary>
    /// Every frame, broadcasts the direction target (possibly null) and, while startAttack is set,
    /// counts down curTime. Example: with curTime 0.02 and a 0.03 s frame, curTime drops below
    /// zero, resets to 1 and one shot is fired. The shot comes from the first player of
    /// GetPlayers(5) at the host, with 500 passed to Utility_ShootHostFromRemoteplayer.
    /// </summary>
    public override void Update()
    {
        base.Update();

        Singleton<EventManager>.instance.BroadCast(EventID.GuideByDir, dirTarget);

        if(startAttack)
        {
            curTime -= Time.deltaTime;
            if(curTime < 0)
            {
                curTime = attackInterval;
                var enemys = Singleton<CtiPlayerManager>.instance.GetPlayers(5);
                if(enemys.Length > 0 && CtiUtility.IsPlayerValid(enemys[0]))
                {
                    Utility_ShootHostFromRemoteplayer(enemys[0].uid, 500);
                }
            }
        }
    }

    /// <summary>
    /// Applies one entry in this order: register its trigger, run its start callback, then perform
    /// its guideType action. A null entry is ignored.
    /// </summary>
    void HandleGatherInfo(GuideInfo info)
    {
        if (info == null)
        {
            return;
        }

        if(info.hasTrigger)
        {
            // The handle is kept so OnGuideToNext can remove this trigger when the batch ends,
            // whichever event ends it.
            activeHandlerList.Add(AddTrigger(info.ctx, false));
        }

        if(info.OnStart != null)
        {
            info.OnStart();
        }

        switch(info.guideType)
        {
            case EGuideType.Text:
                {
                    var textInfo = Utility_GetText(info.guideId);
                    Singleton<EventManager>.instance.BroadCast(EventID.GuideByTextBox, textInfo.TextId, textInfo.TextPos, !inGather);
                }
                break;
            case EGuideType.Panel:
                {
                    Singleton<EventManager>.instance.BroadCast(EventID.GuideByPanel, info.guideId);
                }
                break;
            case EGuideType.MoveTrigger:
                {
                    // The spawned area trigger becomes curTarget so a following DirTarget entry
                    // can point the player at it.
                    curTarget = Utility_SpawnAreaTrigger(info.guideId);
                }
                break;
            case EGuideType.MoveArea:
                {
                    Singleton<EventManager>.instance.BroadCast(EventID.GuideByArea, info.guideId);
                }
                break;
            case EGuideType.Arrow:
                {
                    Singleton<EventManager>.instance.BroadCast(EventID.GuideByArrow, info.guideId);
                }
                break;
            case EGuideType.MoveCamera:
                {
                    curTarget = Utility_SpawnAreaTrigger(info.guideId);
                }
                break;
            case EGuideType.SpawnTarget:
                {
                    // Spawns the bot and immediately finds it as curTarget, so the following
                    // AddParticle entry has something to attach to.
                    Utility_SpawnBot(info.guideId);
                    SearchEnemy();
                }
                break;
            case EGuideType.LockTarget:
                {
                    SearchEnemy();
                }
                break;
            case EGuideType.PoisonArea:
                {
                    Utility_SpawnDamageArea(info.guideId);
                }
                break;
            case EGuideType.PoisonCircle:
                {
                    Singleton<EventManager>.instance.BroadCast(EventID.GuideByCircle, info.guideId);
                }
                break;
            case EGuideType.Damaged:
                {
                    // guideId is read as a bool here; the script passes true converted to int to
                    // start the scripted attacks.
                    startAttack = info.guideId.ToBool();
                }
                break;
            case EGuideType.StartShringk:
                {
                    Utility_ShrinkDamageArea();
                }
                break;
            case EGuideType.Mask:
                {
                    Singleton<EventManager>.instance.BroadCast(EventID.GuideByMask, info.guideId);
                }
                break;
            case EGuideType.EnableJoystick:
                {
                    // guideId is a bitmask over joystick indices 0 to 7: bit i set enables index
                    // i, clear disables it. Example: 3 enables 0 and 1 and disables the rest; 4
                    // enables only 2; 0 disables all eight.
                    for(int i = 0; i < 8; i++)
                    {
                        Singleton<EventManager>.instance.BroadCast(EventID.Joystick_Enable, 
                            i, (info.guideId & (1 << i)) > 0);
                    }
                }
                break;
            case EGuideType.DirTarget:
                {
                    dirTarget = curTarget;
                }
                break;
            case EGuideType.Free:
                {
                    // Marks the guide as free so door updates and big-map toggles stop advancing,
                    // and turns the collector on.
                    isFree = true;
                    if (collector != null)
                    {
                        collector.IsActive = true;
                    }
                }
                break;
            case EGuideType.AddParticle:
                {
                    // Without a current target nothing is created or moved. The effect is
                    // instantiated only once and reused, and is reset to the target's origin at
                    // unit scale.
                    if(curTarget != null)
                    {
                        if(targetParticle == null)
                        {
                            GameObject prefab = Singleton<ResourceManager>.instance.GetPrefab("Exporter/Common/Effect/Enemytarge", false);
                            if (prefab != null)
                            {
                                targetParticle = GameObject.Instantiate(prefab);
                            }
                        }
                        if (targetParticle != null)
                        {
                            targetParticle.transform.SetParent(curTarget.transform);
                            targetParticle.transform.localPosition = Vector3.zero;
                            targetParticle.transform.localScale = Vector3.one;
                        }
                    }
                }
                break;
            case EGuideType.ClearInput:
                {
                    Singleton<EventManager>.instance.BroadCast(EventID.Joystick_Force_Cancel);
                }
                break;
            case EGuideType.GuideRoad:
                {
                    if(guideRoadInventory != null)
                    {
                        for(int i=0;i<guideRoadInventory.Count;i++)
                        {
                            // Only the piece whose position equals guideId stays active; -1
                            // matches none and hides the whole road.
                            guideRoadInventory.Get(i).SetActive(info.guideId == i);
                        }
                    }
                }
                break;
        }

    }


}
