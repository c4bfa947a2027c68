/*
 * Finds what the host player can interact with nearby: items to pick up, doors, players who are
 * dying, and vehicle or actor action points. For each kind it fills a public list and tells the
 * battle UI whether that kind's button should show. A scan starts in one of four ways: a timer in
 * Update, network events that set needRefresh, a force-refresh event, or the host leaving a
 * vehicle. Getting into a vehicle, or setting IsActive to false, clears the lists instead. The
 * door and aid button handlers get an index into doorList or dyingEntityList, so that index means
 * a slot in the list as the last scan left it.
 */
using UnityEngine;
using Chiji.Game.Player;
using System.Collections.Generic;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Entity;
using Chiji.Network;
using Chiji.Util;
using Chiji.Game.Weapon;
using Chiji.Game.Data;
using Chiji.StaticData.Model;
using EVP;
using io.dranonix.chiji_protocol;

public class CtiColliderCollector : MonoBehaviour
{
    /// <summary>
    /// Only colliders on these layers come back from the overlap query, and trigger colliders are
    /// included because the query uses QueryTriggerInteraction.Collide.
    /// </summary>
    public LayerMask layerMask;
    public float radius = 1f;
    /// <summary>
    /// Seconds between timed scans. Update tests it with a strict greater-than, so with 0.5 and
    /// 0.2-second frames the scan runs on the third frame, when curTime reaches 0.6.
    /// </summary>
    public float checkInterval = .5f;
    /// <summary>
    /// Goes up once for each scan that gets past the host-valid and active checks.
    /// </summary>
    public int curCheckTime = 1;
    /// <summary>
    /// Read once in Awake from the fight scene config, then sent as the progress bar duration each
    /// time an aid starts.
    /// </summary>
    private float aidTime;
    /// <summary>
    /// Network callbacks and the timer set this, and Update then runs at most one scan per frame.
    /// This way the scan never runs inside a network callback.
    /// </summary>
    private bool needRefresh;
    private float curTime = .0f;



    private bool isActive = true;
    /// <summary>
    /// The setter returns early when the value has not changed. Setting the same state twice
    /// therefore triggers no second scan or broadcast.
    /// </summary>
    public bool IsActive
    {
        set
        {
            if(value == isActive)
            {
                return;
            }
            isActive = value;

            if(isActive)
            {
                // Turning on rebuilds the lists at once instead of waiting for the next timed
                // scan.
                RefreshList();
            }
            else
            {
                // Turning off empties every list and sends each of the five buttons the same false
                // flag that a scan sends when nothing of that kind is near.
                itemList.Clear();
                doorList.Clear();
                dyingEntityList.Clear();
                entityList.Clear();
                activeVehicle = null;
                Singleton<EventManager>.instance.BroadCast(EventID.Battle_Widget_HideFlag, (int)FunctionButtonType.FUNC_BUTTON_TYPE_GET_OFF_VEHICLE, false);
                Singleton<EventManager>.instance.BroadCast(EventID.Battle_Widget_HideFlag, (int)FunctionButtonType.FUNC_BUTTON_TYPE_GET_ON_VEHICLE_1, false);
                Singleton<EventManager>.instance.BroadCast(EventID.Battle_Widget_HideFlag, (int)FunctionButtonType.FUNC_BUTTON_TYPE_AID, false);
                Singleton<EventManager>.instance.BroadCast(EventID.Battle_Widget_HideFlag, (int)FunctionButtonType.FUNC_BUTTON_TYPE_WAIT_FOR_AID, false);
                Singleton<EventManager>.instance.BroadCast(EventID.Battle_Widget_HideFlag, (int)FunctionButtonType.FUNC_BUTTON_TYPE_DOOR, false);
            }
        }
    }

    /// <summary>
    /// Its height sets how far below this transform the scan sphere is centred. Without a
    /// CharacterController, 2 is used.
    /// </summary>
    private CharacterController controller;

    /// <summary>
    /// Holds item spawns whose entity count is above zero, in overlap order. No button flag depends
    /// on this list.
    /// </summary>
    public List<ItemSpawnWrapper> itemList = new List<ItemSpawnWrapper>();
    /// <summary>
    /// Sorted nearest first by OnDoorListSort, so the index OnHandleDoor receives refers to that
    /// order.
    /// </summary>
    public List<PhysxDynamicWrapper> doorList = new List<PhysxDynamicWrapper>();
    /// <summary>
    /// Kept in overlap order and not sorted. OnHandleAid indexes into it.
    /// </summary>
    public List<CtiAbstractPlayer> dyingEntityList = new List<CtiAbstractPlayer>();
    /// <summary>
    /// Holds the owners of the action points found. Several action-point colliders with the same
    /// owner add that owner once per collider. Sorted nearest first.
    /// </summary>
    public List<CtiEntityWrapper> entityList = new List<CtiEntityWrapper>();
    /// <summary>
    /// The nearest entity in entityList that has at least one free link point, or null. Drive and
    /// get-on commands target it.
    /// </summary>
    public CtiEntityWrapper activeVehicle;

    void Awake()
    {
        aidTime = Singleton<StaticDataManager>.instance.GetFightSceneConfig().FirstAidWaitTime;
        this.controller = GetComponent<CharacterController>();
        // Every listener added here has a matching RemoveListener in OnDestroy. Adding one here
        // means adding its removal there too.
        Singleton<EventManager>.instance.RegisterListener(EventID.ColliderList_ForceRefresh, RefreshList);
        Singleton<EventManager>.instance.RegisterListener<bool, int>(EventID.HostActor_VehicleState_Update, OnVehicleStateUpdate);
        Singleton<EventManager>.instance.RegisterListener<int>(EventID.HostActor_HandleAid, OnHandleAid);
        Singleton<EventManager>.instance.RegisterListener<int>(EventID.HostActor_HandleDoor, OnHandleDoor);
        Singleton<EventManager>.instance.RegisterListener<int>(EventID.HostActor_HandleDrive, OnHandleDrive);
        Singleton<EventManager>.instance.RegisterListener<int>(EventID.HostActor_HandleGetOn, OnHandleGetOn);

        // Updates to the host's own pack, its status or the group and collider syncs only mark a
        // scan as pending. The event's content is never read.
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.PACK_FOR_CUSTOMIZATION_FULL].BubbleEventHandler += OnBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.PACK_FOR_CUSTOMIZATION_ADITION_GRID].BubbleEventHandler += OnBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.PACK_FOR_CUSTOMIZATION_PARTIAL].BubbleEventHandler += OnBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.USER_STATUS_FULLY_UPDATE].BubbleEventHandler += OnBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.USER_STATUS_PARTIAL_UPDATE].BubbleEventHandler += OnBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.GROUP_SYNC_CROSS_ZONE_LITE].BubbleEventHandler += OnBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.GROUP_SYNC_NEARBY].BubbleEventHandler += OnBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.SYNC_COLLIDERS_LITE].BubbleEventHandler += OnBackPackUpdate;

        // These remote-player messages request a scan only when their first cursor matches the
        // host player's ID.
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.PLAYER_BACK_PACK_FOR_CUSTOMIZATION_FULL].BubbleEventHandler += OnRemoteBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.PLAYER_BACK_PACK_FOR_CUSTOMIZATION_ADITION_GRID].BubbleEventHandler += OnRemoteBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.PLAYER_BACK_PACK_FOR_CUSTOMIZATION_PARTIAL].BubbleEventHandler += OnRemoteBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.PLAYER_STATUES_FULLY_UPDATE].BubbleEventHandler += OnRemoteBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.PLAYER_STATUES_PARTIAL_UPDATE].BubbleEventHandler += OnRemoteBackPackUpdate;
    }

    /// <summary>
    /// Mirrors Awake one for one, so no event callback reaches this component after it is
    /// destroyed.
    /// </summary>
    void OnDestroy()
    {
        Singleton<EventManager>.instance.RemoveListener(EventID.ColliderList_ForceRefresh, RefreshList);
        Singleton<EventManager>.instance.RemoveListener<bool, int>(EventID.HostActor_VehicleState_Update, OnVehicleStateUpdate);
        Singleton<EventManager>.instance.RemoveListener<int>(EventID.HostActor_HandleAid, OnHandleAid);
        Singleton<EventManager>.instance.RemoveListener<int>(EventID.HostActor_HandleDoor, OnHandleDoor);
        Singleton<EventManager>.instance.RemoveListener<int>(EventID.HostActor_HandleDrive, OnHandleDrive);
        Singleton<EventManager>.instance.RemoveListener<int>(EventID.HostActor_HandleGetOn, OnHandleGetOn);

        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.PACK_FOR_CUSTOMIZATION_FULL].BubbleEventHandler -= OnBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.PACK_FOR_CUSTOMIZATION_ADITION_GRID].BubbleEventHandler -= OnBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.PACK_FOR_CUSTOMIZATION_PARTIAL].BubbleEventHandler -= OnBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.USER_STATUS_FULLY_UPDATE].BubbleEventHandler -= OnBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.USER_STATUS_PARTIAL_UPDATE].BubbleEventHandler -= OnBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.GROUP_SYNC_CROSS_ZONE_LITE].BubbleEventHandler -= OnBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.GROUP_SYNC_NEARBY].BubbleEventHandler -= OnBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.SYNC_COLLIDERS_LITE].BubbleEventHandler -= OnBackPackUpdate;

        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.PLAYER_BACK_PACK_FOR_CUSTOMIZATION_FULL].BubbleEventHandler -= OnRemoteBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.PLAYER_BACK_PACK_FOR_CUSTOMIZATION_ADITION_GRID].BubbleEventHandler -= OnRemoteBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.PLAYER_BACK_PACK_FOR_CUSTOMIZATION_PARTIAL].BubbleEventHandler -= OnRemoteBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.PLAYER_STATUES_FULLY_UPDATE].BubbleEventHandler -= OnRemoteBackPackUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ProtocalConstant.PLAYER_STATUES_PARTIAL_UPDATE].BubbleEventHandler -= OnRemoteBackPackUpdate;
    }

    /// <summary>
    /// Looks up the target among the dying players from the last scan. It starts the local progress
    /// bar for aidTime seconds, then sends the aid command. An index at or past the list's count
    /// does nothing.
    /// </summary>
    void OnHandleAid(int index)
    {
        if (!CtiUtility.IsHostPlayerValid())
        {
            return;
        }

        if (index < dyingEntityList.Count)
        {
            int entityId = dyingEntityList[index].entityUid;

            Singleton<EventManager>.instance.BroadCast(EventID.BattleProgressBar_StartProgress,
                (int)BattleProgressBar.EProgressBarNetStatusType.AID, entityId, aidTime);
            Singleton<CtiCommoncmd>.instance.Aid(entityId);
        }
    }

    /// <summary>
    /// Chooses the door's next state from its current state. CLOSE or SKILL_CLOSE opens it, outward
    /// if the host stands outside the room and inward otherwise. Any other state closes it.
    /// </summary>
    void OnHandleDoor(int index)
    {
        if (!CtiUtility.IsHostPlayerValid())
        {
            return;
        }
        if(index < doorList.Count)
        {
            bool checkOutSideRoom = Singleton<CtiDoorManager>.instance.CheckOutSideRoom(Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.cachedTrans.position, doorList[index].transform);
            DoorStatus toggleStatus = (DoorStatus)Singleton<CtiDoorManager>.instance.GetDoorState(doorList[index].miUid);
            if ( (sbyte) toggleStatus == (sbyte) DoorStatus.CLOSE
                || toggleStatus == DoorStatus.SKILL_CLOSE
                )// close
            {
                Singleton<CtiDoorManager>.instance.SendDoorToggle(doorList[index].miUid, checkOutSideRoom ? DoorStatus.OPEN_OUT : DoorStatus.OPEN_IN);
            }
            else
            {// open
                Singleton<CtiDoorManager>.instance.SendDoorToggle(doorList[index].miUid, DoorStatus.CLOSE);
            }

        }
    }

    /// <summary>
    /// Sends a drive request for activeVehicle, whatever index arrives. If the last scan found no
    /// vehicle with a free point, nothing is sent.
    /// </summary>
    void OnHandleDrive(int index)
    {
        if (!CtiUtility.IsHostPlayerValid())
        {
            return;
        }
        // drive
        if(activeVehicle != null)
        {
            Singleton<CtiCommoncmd>.instance.SendUseVehicle(activeVehicle.miID, io.dranonix.chiji_protocol.VehicleUseType.Drive);
        }
    }

    /// <summary>
    /// Same as OnHandleDrive, but asks to sit instead of drive.
    /// </summary>
    void OnHandleGetOn(int index)
    {
        if (!CtiUtility.IsHostPlayerValid())
        {
            return;
        }
        if (activeVehicle != null)
        {
            Singleton<CtiCommoncmd>.instance.SendUseVehicle(activeVehicle.miID, io.dranonix.chiji_protocol.VehicleUseType.Sit);
        }
    }

    /// <summary>
    /// Drive and Sit empty the lists and activeVehicle, so no pickup, door or aid targets remain
    /// while in a vehicle. Button flags are not re-sent here. Leave triggers a fresh scan, and
    /// other values change nothing. Auto-run is stopped in every case.
    /// </summary>
    void OnVehicleStateUpdate(bool isTitan, int state)
    {
        switch ((io.dranonix.chiji_protocol.VehicleUseType)state)
        {
            case io.dranonix.chiji_protocol.VehicleUseType.Drive:
                itemList.Clear();
                doorList.Clear();
                dyingEntityList.Clear();
                entityList.Clear();
                activeVehicle = null;
                break;
            case io.dranonix.chiji_protocol.VehicleUseType.Sit:
                itemList.Clear();
                doorList.Clear();
                dyingEntityList.Clear();
                entityList.Clear();
                activeVehicle = null;
                break;
            case io.dranonix.chiji_protocol.VehicleUseType.Leave:
                RefreshList();
                break;
        }
        Singleton<EventManager>.instance.BroadCast(EventID.Battle_Stop_AutoRun);
    }

    void OnBackPackUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        needRefresh = true;
    }

    void OnRemoteBackPackUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        if(bubbleevent.curs[0] == Singleton<CtiPlayerManager>.instance.HostPlayerID)
        {
            needRefresh = true;
        }
    }

    void Update()
    {
        // curTime is reset to zero rather than reduced by the interval, so any time beyond the
        // interval is dropped.
        curTime += Time.deltaTime;
        if (curTime > checkInterval)
        {
            needRefresh = true;
            curTime = .0f;
        }
        if(needRefresh)
        {
            RefreshList();
        }
    }

    /// <summary>
    /// Rebuilds all the lists from one sphere overlap, then broadcasts all five button flags, so
    /// the buttons always match the latest scan.
    /// </summary>
    void RefreshList()
    {
        // Cleared before the early returns. A pending request is therefore dropped, not retried
        // every frame, while the host is invalid or this is inactive.
        needRefresh = false;
        if (!CtiUtility.IsHostPlayerValid() || !isActive)
        {
            return;
        }
        this.curCheckTime++;
        EPlayerState state = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.playerState;
        EPlayerGameState gameState = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.gameState;
        // Immortal hosts, and hosts in the death-destroy game state, return before anything is
        // cleared. The previous lists and button states stay as they were.
        if (state == EPlayerState.E_PLAYER_ST_IMMORTAL
            ||
            gameState == EPlayerGameState.E_GAME_PLAYER_ST_DEATH_DESTROY
            )
        {
            return;
        }

        itemList.Clear();
        doorList.Clear();
        dyingEntityList.Clear();
        entityList.Clear();
        activeVehicle = null;

        bool needDoorFlag = false;
        bool needGetOffFlag = false;
        bool needGetOnFlag = false;
        bool needAidFlag = false;

        float height = controller != null ? controller.height : 2f;
        // The centre is half the controller height below this transform. With the default height
        // of 2, that puts it 1 unit down, and the sphere reaches radius from there.
        Collider[] arr = Physics.OverlapSphere(transform.position - (Vector3.up * height) / 2, radius, layerMask, QueryTriggerInteraction.Collide);
        for (int i = 0; i < arr.Length; ++i)
        {
            ItemSpawnWrapper itemSpawnWrapper = arr[i].GetComponent<ItemSpawnWrapper>();
            // An item collider whose count is 0 is not added here. It falls through to the door,
            // player and action-point checks below.
            if (itemSpawnWrapper != null && itemSpawnWrapper.GetEntity() != null && itemSpawnWrapper.GetEntity().miCount > 0)
            {
                #region Item
                itemList.Add(itemSpawnWrapper);

                #endregion
            }
            else
            {
                // While the host is dying, only items are collected. Doors, dying players and
                // vehicles are skipped, so their flags stay false.
                if(state == EPlayerState.E_PLAYER_ST_DYING)
                {   // if self dying ,just get item
                    continue;
                }
                // The door check comes first. A collider recognised as a door is never also tested
                // as a player or an action point.
                PhysxDynamicWrapper doorWrapper = CtiDoorManager.CheckDoor(arr[i]);
                if (doorWrapper != null )
                {
                    doorList.Add(doorWrapper);
                    needDoorFlag = true;
                }
                else
                {// human
                    CtiCollider col = arr[i].GetComponent<CtiCollider>();
                    if (col != null && col.Entity != null)
                    {
                        CtiAbstractPlayer player = col.Entity as CtiAbstractPlayer;
                        if (player != null && player.playerState == EPlayerState.E_PLAYER_ST_DYING)
                        {
                            // The continue skips the action-point check for this collider, so a
                            // dying player is never also listed as a vehicle owner.
                            dyingEntityList.Add(player);
                            needAidFlag = true;
                            continue;
                        }
                    }
                    ActionPoint ap = arr[i].GetComponent<ActionPoint>();
                    if (ap != null )
                    {
                        // Only VehicleController or ActorEntityWrapper owners count. Their
                        // master's vehicle state must be neither broken nor destroyed.
                        if ((ap.Owner is VehicleController) ||(ap.Owner is ActorEntityWrapper))
                        { 
							CtiAbstractPlayer vhPlayer = ap.Owner.master as CtiAbstractPlayer;
							if (vhPlayer.vehicleState != EVehicleState.E_VEHICLE_ST_BROKEN && vhPlayer.vehicleState != EVehicleState.E_VEHICLE_ST_DSTROYED)
							{
								entityList.Add(ap.Owner);
							}
						}
                    }
                }
            }
        }
        // Both sorts order by squared distance from this transform, nearest first, which avoids a
        // square root.
        doorList.Sort(OnDoorListSort);
        entityList.Sort(OnEntityListSort);
        // Walks entities from nearest to farthest and stops at the first one with a free link
        // point. The get-on and get-off flags therefore describe that one entity.
        for (int j=0; j < entityList.Count; j++)
        {
            // A crashed motorcycle is skipped completely, even when it has free points.
            if (entityList[j] is RMCRealisticMotorcycleController && (entityList[j] as RMCRealisticMotorcycleController).IsCrashed())
            {
                continue;
            }
            ActionPoint[] points = entityList[j].LinkPoints;
            for (int i = 0; i < points.Length; i++)
            {
                // A point is free when nothing is linked to it. Action type 0 sets the get-off
                // flag, and any other type sets the get-on flag. One entity can set both.
                if (points[i] != null && points[i]._linkEntity == null )
                {
                    if (points[i].m_ActionType == 0)
					{
						needGetOffFlag = true;
						
					}
                    else
					{
						needGetOnFlag = true;
					}
                }
            }
            if (needGetOffFlag || needGetOnFlag)
            {
                activeVehicle = entityList[j];
                break;
            }
        }

        // Each flag is true only when this scan found something of its kind. Aid and wait-for-aid
        // both follow the same needAidFlag.
        Singleton<EventManager>.instance.BroadCast(EventID.Battle_Widget_HideFlag, (int)FunctionButtonType.FUNC_BUTTON_TYPE_DOOR, needDoorFlag);
        Singleton<EventManager>.instance.BroadCast(EventID.Battle_Widget_HideFlag, (int)FunctionButtonType.FUNC_BUTTON_TYPE_WAIT_FOR_AID, needAidFlag);
        Singleton<EventManager>.instance.BroadCast(EventID.Battle_Widget_HideFlag, (int)FunctionButtonType.FUNC_BUTTON_TYPE_AID, needAidFlag);
        Singleton<EventManager>.instance.BroadCast(EventID.Battle_Widget_HideFlag, (int)FunctionButtonType.FUNC_BUTTON_TYPE_GET_OFF_VEHICLE, needGetOffFlag);
        Singleton<EventManager>.instance.BroadCast(EventID.Battle_Widget_HideFlag, (int)FunctionButtonType.FUNC_BUTTON_TYPE_GET_ON_VEHICLE_1, needGetOnFlag);
    }

    /// <summary>
    /// Returns 1 when x is farther and -1 when y is farther. Example: a door 1 unit away (squared
    /// 1) against one 3 units away (squared 9) returns -1, so the nearer door sorts first. Equal
    /// distances return 0.
    /// </summary>
    int OnDoorListSort(PhysxDynamicWrapper x, PhysxDynamicWrapper y)
    {
        float distX = (x.transform.position - transform.position).sqrMagnitude;
        float distY = (y.transform.position - transform.position).sqrMagnitude;
        if (distX > distY)
        {
            return 1;
        }
        else if(distY > distX)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// Same ordering as OnDoorListSort, measured from each entity's Transform property.
    /// </summary>
    int OnEntityListSort(CtiEntityWrapper x, CtiEntityWrapper y)
    {
        float distX = (x.Transform.position - transform.position).sqrMagnitude;
        float distY = (y.Transform.position - transform.position).sqrMagnitude;
        if (distX > distY)
        {
            return 1;
        }
        else if (distY > distX)
        {
            return -1;
        }
        return 0;
    }
}
