using System.Collections.Generic;
using Google.Protobuf.Collections;

namespace Chiji.cache.proxy_model
{
    /// <summary>
    /// Proxy-model record: one player of FightScenePM.remotePlayers, keyed by uid.
    /// </summary>
    public class RemoteFightPlayerPM
    {
        public int uid;
        public int rid;
        public int playerMotionState;
        public int playerState;
        public Dictionary<int, EquipmentPM> equipmentSlot = new Dictionary<int, EquipmentPM>();
        public int activeWeaponSlot;
        public Dictionary<int, WeaponPM> weaponSlot = new Dictionary<int, WeaponPM>();
        public string nickname;
        public int hp;
        public int nation;
        public int hatRId;
        public int backpackRId;
        public int parachuteRId;
        public int parachuteBaseRId;
        public int killCount;
        public int vehicleState;
        public int vehicleUId;
        public int gameStatus;
        public int clientAction;
        public int carriedSkillRId;
        public Dictionary<int, byte> attachedBuffEffects = new Dictionary<int, byte>();
        public int castSkill_RemainTime;
        public float footstep_VolumeModifier;
        public byte[] pos;
        public int quat;
        public int titanEnergy;
        public int score;
        public TitanPM spawnTitan = new TitanPM();
        public int killTitanCount;
        public int myTeamIndex;
    }

    /// <summary>
    /// Proxy-model record: one equipment slot of a remote player, keyed by slotType.
    /// </summary>
    public class EquipmentPM
    {
        public int slotType;
        public int rid;
    }

    /// <summary>
    /// Proxy-model record: one weapon slot of a remote player, keyed by slotType.
    /// </summary>
    public class WeaponPM
    {
        public int slotType;
        public int uid;
        public int rid;
        public int rest_ammo;
        public Dictionary<int, WeaponAccessoriesPM> slots = new Dictionary<int, WeaponAccessoriesPM>();
    }

    /// <summary>
    /// Proxy-model record: one accessory slot of a weapon, keyed by slotType.
    /// </summary>
    public class WeaponAccessoriesPM
    {
        public int slotType;
        public int rid;
    }

    /// <summary>
    /// Proxy-model record: the titan a remote player spawned.
    /// </summary>
    public class TitanPM
    {
        public int uid;
        public int rid;
        public int hp;
        public int shield;
        public RepeatedField<int> weaponModules = new RepeatedField<int>();
        public byte[] pos;
        public int quat;
        public bool isActive;
    }

    /// <summary>
    /// Proxy-model record: one item lying in the scene (FightScenePM.spawnItems), keyed by uid.
    /// </summary>
    public class SpawnItemPM
    {
        public int uid;
        public int rid;
        public int count;
        public byte[] pos;
        public RepeatedField<int> bulletUIds = new RepeatedField<int>();
    }

    /// <summary>
    /// Proxy-model record: one parcel in the scene (FightScenePM.spawnParcels), keyed by uid.
    /// </summary>
    public class SpawnParcelPM
    {
        public int uid;
        public int rid;
        public Dictionary<int, ParcelItemPM> items = new Dictionary<int, ParcelItemPM>();
        public byte[] pos;
    }

    /// <summary>
    /// Proxy-model record: one item of a parcel, keyed by uid.
    /// </summary>
    public class ParcelItemPM
    {
        public int uid;
        public int rid;
        public int count;
    }

    /// <summary>
    /// Proxy-model record: one thrown grenade (FightScenePM.throwGrenades), keyed by uid.
    /// </summary>
    public class GrenadePM
    {
        public int uid;
        public int rid;
        public int seq;
        public int ownerUid;
        public byte[] pos;
        public byte[] dir;
    }

    /// <summary>
    /// Proxy-model record: one vehicle of the scene (FightScenePM.vehicles), keyed by uid.
    /// </summary>
    public class FightVehiclePM
    {
        public int uid;
        public int rid;
        public int hp;
        public int vehicleState;
        public int gasAmount;
        public int driverUId;
        public Dictionary<int, FightVehicleSeatPM> passengers = new Dictionary<int, FightVehicleSeatPM>();
        public byte[] pos;
        public int dir;
        public int recentOwnerUId;
        public int shield;
        public Dictionary<int, FightVehicleWeaponPM> weaponSlot = new Dictionary<int, FightVehicleWeaponPM>();
        public int activeWeapon;
    }

    /// <summary>
    /// Proxy-model record: one seat of a vehicle, keyed by uid.
    /// </summary>
    public class FightVehicleSeatPM
    {
        public int uid;
        public int seatState;
        public int ownerUId;
    }

    /// <summary>
    /// Proxy-model record: one weapon slot of a vehicle, keyed by slotIndex.
    /// </summary>
    public class FightVehicleWeaponPM
    {
        public int slotIndex;
        public int rid;
        public int uid;
        public int curAmmo;
        public int shootNotify;
    }
}

namespace Chiji.utils.common
{
    /// <summary>
    /// Proxy-model record: one grenade explosion point (FightScenePM.grenadesExplosionPoints), keyed by uid.
    /// </summary>
    public class GrenadeExplosionPM
    {
        public int uid;
        public int rid;
        public byte[] pos;
    }
}
