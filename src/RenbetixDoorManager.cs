/*
 * Keeps a client-side table of scene doors and plays their open and close animations and sounds to
 * match door states held in the fight scene proxy model. Init subscribes to proxy model updates
 * for doors and vehicle passengers and reads door sound settings. Door objects are registered with
 * AddDoor. A door update calls OpenDoor or CloseDoor, which share mDoorPrevStatusMap so a close
 * can reverse the same animation the open used. SyncDoorStatus applies the stored states silently.
 * The vehicle handlers either re-seat the host player or attach passengers to a vehicle's link
 * points.
 */
using System.Collections.Generic;
using Chiji.Game.Data;
using UnityEngine;
using io.dranonix.chiji_protocol;

using Chiji.cache.proxy_model;
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.Game.Scene;
using Chiji.Network;
using Chiji.Sound;
using Chiji.Util;

public class CtiDoorManager : Singleton<CtiDoorManager> {
    Chiji.cache.proxy_model.ProxyModelHandler mProxyModelHandler;
    /// <summary>
    /// Doors that can be animated, keyed by uid; a uid missing here is ignored by OpenDoor and
    /// CloseDoor.
    /// </summary>
    Dictionary<int, PhysxDynamicWrapper> mDoorMap = new Dictionary<int, PhysxDynamicWrapper>();
    /// <summary>
    /// Last status applied to each door; it tells CloseDoor which open animation to run in reverse.
    /// </summary>
    public Dictionary<int, int> mDoorPrevStatusMap = new Dictionary<int, int>();
    float mfOpenDoorMaxDistance;
    float mfCloseDoorMaxDistance;
    float mfOpenDoorVolume;
    float mfCloseDoorVolume;

	/// <summary>
	/// Volume factor for skill-driven opens and closes; with a configured open volume of 0.8, a
	/// skill open plays at 0.8 * 0.3 = 0.24.
	/// </summary>
	float mfSkillVolumePlus = 0.3f;

    public override void Init()
    {
        mProxyModelHandler = ProxyModelManager.instance.chijiProxyModelHandler();
        // These subscriptions are what drive door animation and passenger seating; their handlers
        // read proxy model data that must already be updated when the event fires.
        mProxyModelHandler.eventHandlers[ProxyModelType.kFightSceneDoorsUpdate].BubbleEventHandler += OnRecvDoor;
        mProxyModelHandler.eventHandlers[ProxyModelType.kFightScenePMVehiclePassengers].BubbleEventHandler += OnRecvVehicleLocalPassengers;
        mProxyModelHandler.eventHandlers[ProxyModelType.kFightScenePMVehicles].BubbleEventHandler += OnRecvVehiclePassengers;

        io.dranonix.chiji.fbs.Sound sounddata_open = new io.dranonix.chiji.fbs.Sound();
        // The distance and volume read from these two sound records are cached once here and used
        // for every door sound.
        StaticDataManager.instance.getSound(4, out sounddata_open);
        io.dranonix.chiji.fbs.Sound sounddata_close = new io.dranonix.chiji.fbs.Sound();
        StaticDataManager.instance.getSound(5, out sounddata_close);
        mfOpenDoorMaxDistance = sounddata_open.MaxDistance;
        mfCloseDoorMaxDistance = sounddata_close.MaxDistance;
        mfOpenDoorVolume = sounddata_open.Volume;
        mfCloseDoorVolume = sounddata_close.Volume;

        base.Init();
    }

    public override void UnInit()
    {
        mDoorMap.Clear();
        mDoorPrevStatusMap.Clear();

        base.UnInit();
    }

    public static PhysxDynamicWrapper CheckDoor(Collider obj)
    {
        return obj.GetComponent<PhysxDynamicWrapper>();
    }

    /// <summary>
    /// Only the first door for a uid is kept, and only objects whose meType is eObstacleTypeNone
    /// are registered.
    /// </summary>
    public void AddDoor(int uid, PhysxDynamicWrapper door)
    {
        if (mDoorMap.ContainsKey(uid) || door.meType != ObstacleType.eObstacleTypeNone)
            return;
        mDoorMap.Add(uid, door);
    }

    public void SendDoorToggle(int uid, DoorStatus doorState)
    {
        CtiCommoncmd.instance.OpenDoor(uid, doorState);
    }

    PhysxDynamicWrapper GetDoor(int uid)
    {
        if (mDoorMap.ContainsKey(uid))
        {
            return mDoorMap[uid];
        }
        return null;
    }

    public int GetDoorState(int uid)
    {
        if(mProxyModelHandler.FightScenePM().doors.ContainsKey(uid))
        {
            return mProxyModelHandler.FightScenePM().doors[uid];
        }
        // A uid the proxy model does not know returns 0, the same value as a door whose stored
        // state is 0.
        return 0;
    }

    public void OpenDoor(int uid, int status, bool bPlaySound = true, float fVolume = 1)
    {
        var door = GetDoor(uid);
        if (door != null)
        {
            // Inactive doors are skipped before the status is recorded, so their previous state is
            // left unchanged.
            if (!door.gameObject.activeSelf)
                return;
            DoorStatus doorState = (DoorStatus)status;

            // Stored before the animation plays so a later CloseDoor can pick open02 for outward
            // opens and open for the rest.
            mDoorPrevStatusMap[uid] = status;

            // An open door's collider becomes a trigger so it no longer blocks movement; CloseDoor
            // turns this back off.
            door.GetComponent<BoxCollider>().isTrigger = true;
            Animation ani = door.transform.parent.GetComponent<Animation>();
            if(doorState == DoorStatus.OPEN_OUT || doorState == DoorStatus.SKILL_OPEN_OUT)
            {
                ani["open02"].speed = 1;
                ani.Play("open02");
            }
            else
            {
                ani["open"].speed = 1;
                ani.Play("open");
            }
            if (bPlaySound)
            {
                AudioClip clip = BattleSoundClipPreload.instance.GetAudioClip(SoundID.DOOR_OPEN);
                var audio = SoundManager.instance.PlaySoundEx(clip, mfOpenDoorVolume * fVolume, false, false, door.transform);
                if (audio != null)
                {
                    audio.Set3DMaxDistance(mfOpenDoorMaxDistance);
                }
            }
        }
    }

    public void CloseDoor(int uid, bool bPlaySound = true, float fVolume = 1)
    {
        var door = GetDoor(uid);
        if (door != null)
        {
            if (!door.gameObject.activeSelf)
                return;

            door.GetComponent<BoxCollider>().isTrigger = false;
            Animation ani = door.transform.parent.GetComponent<Animation>();

            //check prev state
            int prevStatus;
            // With no recorded entry, prevStatus stays 0 and is compared like any other status.
            // The entry is then reset to CLOSE, so a repeated close plays the inward animation.
            mDoorPrevStatusMap.TryGetValue(uid, out prevStatus);
            DoorStatus prevDoorState = (DoorStatus)prevStatus;
            mDoorPrevStatusMap[uid] = (int)DoorStatus.CLOSE;
            if (prevDoorState == DoorStatus.OPEN_OUT || prevDoorState == DoorStatus.SKILL_OPEN_OUT)
            {
                // Starting at the clip's end with speed -1 plays the open animation backwards,
                // which shows the door closing from the side it opened to.
                ani["open02"].time = ani["open02"].length;
                ani["open02"].speed = -1;
                ani.Play("open02");
            }
            else
            {
                ani["open"].time = ani["open"].length;
                ani["open"].speed = -1;
                ani.Play("open");
            }
            if (bPlaySound)
            {
                AudioClip clip = BattleSoundClipPreload.instance.GetAudioClip(SoundID.DOOR_CLOSE);
                var audio = SoundManager.instance.PlaySoundEx(clip, mfCloseDoorVolume * fVolume, false, false, door.transform);
                if (audio != null)
                {
                    audio.Set3DMaxDistance(mfCloseDoorMaxDistance);
                }
            }
        }
    }

    /// <summary>
    /// curs[0] is the door uid, and its new status is read back from the fight scene proxy model.
    /// CLOSE and SKILL_CLOSE close the door, and skill opens open it, both at the skill volume
    /// factor; every other status is treated as a normal open at full volume.
    /// </summary>
    void OnRecvDoor(Chiji.Network.ProxyModelUpdateEvent bubbleEvent)
    {
        int insNo = bubbleEvent.curs[0];
        if (bubbleEvent.updateWay == Io.Dranonix.CommonProtocol.Pb.PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update)
        {
            if (mProxyModelHandler.FightScenePM().doors[insNo] == (int)DoorStatus.CLOSE)
            {
                CloseDoor(insNo, true, 1);
            }
            else if (mProxyModelHandler.FightScenePM().doors[insNo] == (int)DoorStatus.SKILL_CLOSE)
            {
                CloseDoor(insNo, true, mfSkillVolumePlus);
            }
            else if (mProxyModelHandler.FightScenePM().doors[insNo] == (int)DoorStatus.SKILL_OPEN_IN
                || mProxyModelHandler.FightScenePM().doors[insNo] == (int)DoorStatus.SKILL_OPEN_OUT)
            {
                OpenDoor(insNo, mProxyModelHandler.FightScenePM().doors[insNo], true, mfSkillVolumePlus);
            }
            else
            {
                OpenDoor(insNo, mProxyModelHandler.FightScenePM().doors[insNo], true, 1);
            }
        }
    }

    /// <summary>
    /// Only acts while the host player is steering and the vehicle is known to the proxy model. If
    /// the vehicle's master is not the local entity, it is first snapped to the proxy model's
    /// position and rotation. Then the host leaves its action point and, if it is still steering
    /// afterwards, asks the server again to drive or sit depending on IsDriver.
    /// </summary>
    void OnRecvVehicleLocalPassengers(Chiji.Network.ProxyModelUpdateEvent bubbleEvent)
    {
        var hostPlayer = CtiPlayerManager.instance.HostPlayer;
        var hostPlayerActivity = hostPlayer.entityActivity as CtiTPCPlayerActivity;
        if (!hostPlayerActivity.IsSteer)
            return;
        var fsPM = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM();
        int vehicleUid = bubbleEvent.curs[0];
        FightVehiclePM vehiclePM = null;
        if (!fsPM.vehicles.TryGetValue(vehicleUid, out vehiclePM))
            return;
        var vehicle = hostPlayerActivity.ActionPointer().Owner;
        if ( vehicle != null
            && vehicle.master != null
            && vehicle.master.syncState != SyncEntityState.e_Local_Entity)
        {
            // pos holds a FlatBuffers Vec3 and dir a packed integer quaternion, and both are
            // decoded into Unity types before being applied.
            var buffer = new FlatBuffers.ByteBuffer(vehiclePM.pos);
            var newPos = Vec3.GetRootAsVec3(buffer);
            var newDir = new compressed_quaternion();
            Quaternion quatDir = newDir.FromI32ToQuaternion(vehiclePM.dir);
            vehicle.master.entityActivity.SetEntityPosition(new Vector3(newPos.X, newPos.Y, newPos.Z));
            vehicle.master.entityActivity.SetEntityRotation(quatDir);
        }
        var actPoint = hostPlayerActivity.ActionPointer();
        actPoint.OnExit();
        if (hostPlayerActivity.IsSteer)
        {
            CtiCommoncmd.instance.SendUseVehicle(actPoint.Owner.miID, hostPlayerActivity.IsDriver ? VehicleUseType.Drive : VehicleUseType.Sit);
        }
    }

    /// <summary>
    /// curs[0] is the vehicle uid and curs[1] the link point id. The link point whose action type
    /// equals that id gets OnEnter with the passenger's controller, or null when that player is
    /// unknown locally, and the search stops at the first match.
    /// </summary>
    void OnRecvVehiclePassengers(Chiji.Network.ProxyModelUpdateEvent bubbleEvent)
    {
        var fsPM = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM();
        int vehicleUid = bubbleEvent.curs[0];
        int linkPointId = bubbleEvent.curs[1];
        FightVehiclePM vehiclePM = null;
        if (fsPM.vehicles.TryGetValue(vehicleUid, out vehiclePM))
        {
            var vehicleWrapper = CtiPlayerManager.instance.GetPlayer(vehicleUid);
            if ( vehicleWrapper != null && vehicleWrapper.playerEntity is CtiVehicle )
            {
                var linkPoints = vehicleWrapper.playerEntity.playerController.LinkPoints;
                for( int i=0; linkPoints != null && i<linkPoints.Length; ++i )
                {
                    var actPoint = linkPoints[i];
                    if( (int)(actPoint.m_ActionType) == linkPointId)
                    {
                        var plyHandle = CtiPlayerManager.instance.GetPlayer( vehiclePM.passengers[linkPointId].ownerUId );
                        actPoint.OnEnter(plyHandle != null ? plyHandle.playerEntity.playerController : null );
                        break;
                    }
                }
            }
        }
    }

	//--------------------------------------------------------------------------------
	//室內外判斷，由於玩家在室內走外面的門都會開門( 記錄玩家坐標和門記得方向與向量 )
	public bool CheckOutSideRoom(Vector3 playerPos, Transform door)
    {
        // Positive when the door's right axis points away from the player. For example, with
        // door.right along +X, a door at x=0 and a player at x=2, the direction is (-1,0,0) and
        // the dot is -1, so the result is true.
        Vector3 normalRoomToDoorDir = (door.position - playerPos).normalized;
            return Vector3.Dot(normalRoomToDoorDir, door.right) < 0f;
	}	
	

    /// <summary>
    /// Applies every door state from the proxy model without sound, so all doors match the server
    /// at once, for example after re-entering a scene.
    /// </summary>
    public void SyncDoorStatus()
    {
        FightScenePM fightScencePM = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM();
        if(fightScencePM != null)
        {
            Dictionary<int, int>.Enumerator iter = fightScencePM.doors.GetEnumerator();
            while(iter.MoveNext())
            {
                if(iter.Current.Value == (int)DoorStatus.CLOSE)
                {
                    CloseDoor(iter.Current.Key, false, 1);
                    continue;
                }
                OpenDoor(iter.Current.Key, iter.Current.Value, false, 1);
            }
        }
    }

    /// <summary>
    /// Same as the full sync but for one door, and nothing happens if the proxy model has no state
    /// for that uid.
    /// </summary>
    public void SyncDoorStatus(int uid)
    {
        FightScenePM fightScencePM = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM();
        int doorStatus;
        if (fightScencePM != null && fightScencePM.doors.TryGetValue(uid, out doorStatus) )
        {
            if(doorStatus == (int)DoorStatus.CLOSE)
            {
                CloseDoor(uid, false, 1);
                return;
            }
            OpenDoor(uid, doorStatus, false, 1);
        }
    }
}
