/*
 * Gives names of its own to the event keys that ProxyModelHandler.eventHandlers is keyed by.
 * Nearly every value here is a ProxyModelIndex constant reached through the PMI alias; PMState
 * instead holds player-state values, and BarreleyeOp takes another handler's constant. Enum
 * members must be cast to int before they can serve as dictionary keys, while the const ints in
 * the static classes can be used directly. Several names share one value, so they reach the same
 * listener however they are spelled.
 */
using PMI = Chiji.cache.proxy_model.ProxyModelIndex;
using PlayerState = io.dranonix.chiji_protocol.PlayerState;

// The proxy-model event keys that the code names in its own words. A key is what a proxy model bubbles:
// its cache id when it arrives whole, a field index when that field changes. Each name below is the
// ProxyModelIndex value of the change it waits for.

namespace Chiji.Network
{
    /// <summary>
    /// Lobby keys taken from PlayerPM, plus one from MailDataPM.
    /// </summary>
    public enum PM
    {
        nick = PMI.PlayerPM_nickname,
        needCreateCharacter = PMI.PlayerPM_createCharacterTrigger,
        playerStatus = PMI.PlayerPM_status,
        rewardMailDataMD5 = PMI.MailDataPM_rewardMailDataMD5,
    }

    /// <summary>What the host's pick-up list must refresh on: local backpack changes, remote equipment/weapon changes.</summary>
    public enum ProtocalConstant
    {
        /// <summary>
        /// This value is the whole FightPlayerPM cache id, so it matches a full push of the host
        /// player's model; the other backpack members are the backpack's field and record-field
        /// indices.
        /// </summary>
        USER_STATUS_FULLY_UPDATE = PMI.FightPlayerPM,
        PACK_FOR_CUSTOMIZATION_FULL = PMI.FightPlayerPM_backpack,
        GROUP_SYNC_CROSS_ZONE_LITE = PMI.FightPlayerPM_backpack_maxLoad,
        GROUP_SYNC_NEARBY = PMI.FightPlayerPM_backpack_currentLoad,
        PACK_FOR_CUSTOMIZATION_ADITION_GRID = PMI.FightPlayerPM_backpack_items,
        SYNC_COLLIDERS_LITE = PMI.FightPlayerPM_backpack_items_uid,
        USER_STATUS_PARTIAL_UPDATE = PMI.FightPlayerPM_backpack_items_rid,
        PACK_FOR_CUSTOMIZATION_PARTIAL = PMI.FightPlayerPM_backpack_items_count,

        /// <summary>
        /// Remote players are watched through their equipmentSlot and weaponSlot collections and
        /// the rid and slots fields inside them, not through the whole remote player record.
        /// </summary>
        PLAYER_STATUES_FULLY_UPDATE = PMI.FightScenePM_remotePlayers_equipmentSlot,
        PLAYER_STATUES_PARTIAL_UPDATE = PMI.FightScenePM_remotePlayers_equipmentSlot_rid,
        PLAYER_BACK_PACK_FOR_CUSTOMIZATION_FULL = PMI.FightScenePM_remotePlayers_weaponSlot,
        PLAYER_BACK_PACK_FOR_CUSTOMIZATION_PARTIAL = PMI.FightScenePM_remotePlayers_weaponSlot_rid,
        PLAYER_BACK_PACK_FOR_CUSTOMIZATION_ADITION_GRID = PMI.FightScenePM_remotePlayers_weaponSlot_slots,
    }

    /// <summary>
    /// Its only member is the loadingEndPlayerCount field key of FightScenePM.
    /// </summary>
    public enum PBFocus
    {
        FightScene = PMI.FightScenePM_loadingEndPlayerCount,
    }

    public enum ChijiViewProtocol
    {
        /// <summary>
        /// The gas and hp keys are fields of a vehicle record, so they match a change in any
        /// vehicle's gasAmount or hp.
        /// </summary>
        VIEW_PRIVATE_VEHICLE_ACTOR_PROPERTY_GAS = PMI.FightScenePM_vehicles_gasAmount,
        VIEW_PRIVATE_VEHICLE_ACTOR_PROPERTY_HP = PMI.FightScenePM_vehicles_hp,
    }

    public partial class ProxyModelUpdateEvent
    {
        /// <summary>Keys of the lobby's player status and of every team change.</summary>
        public static class Type
        {
            /// <summary>
            /// This has the same value as PM.playerStatus, EProxyModelType.PLAYER_PM and
            /// ModuleOp.PlayerStatusUpdate, so all four names share one listener.
            /// </summary>
            public const int STATUS_CHANGE = PMI.PlayerPM_status;

            public const int CTI_TEAM_PLAYER_INFO = PMI.TeamPM;
            /// <summary>
            /// This has the same value as CTI_TEAM_PLAYER_INFO: both are the TeamPM cache id,
            /// matched by a full team push.
            /// </summary>
            public const int TEAM_INFO_CHANGE = PMI.TeamPM;
            public const int CTI_TEAM_PLAYER_TO_CLOSE = PMI.TeamPM_uid;
            public const int CTI_TEAM_LEADER_GET_ONLINE = PMI.TeamPM_leader;
            public const int CTI_TEAM_PLAYER_QUIT_RESP = PMI.TeamPM_member;
            public const int CTI_PLAYER_BE_KICKED = PMI.TeamPM_member_uid;
            public const int CTI_PLAYER_QUIT_TEAM_NOTIFY = PMI.TeamPM_member_data;
            public const int CTI_TEAM_READY_STATE_BROADCAST = PMI.TeamPM_member_isReady;
            public const int CTI_PLAYER_BE_KICK_NOTIFY = PMI.TeamPM_member_equipHat;
            public const int CTI_RECEIVE_INVITATION = PMI.TeamPM_member_equipBackpack;
            public const int CTI_PLAYER_BE_INVITED_TO_JOIN_TEAM = PMI.TeamPM_member_equipAgent;
        }

        /// <summary>Keys that the in-process tutorial server bubbles after changing the proxy models itself.</summary>
        public enum ETYPE
        {
            /// <summary>
            /// E_FIGHT_PLAYER equals ProtocalConstant.USER_STATUS_FULLY_UPDATE, and
            /// E_BACKPACK_WEIGHT equals GROUP_SYNC_NEARBY, so each pair shares a listener.
            /// </summary>
            E_FIGHT_SCENE = PMI.FightScenePM,
            E_FIGHT_PLAYER = PMI.FightPlayerPM,
            E_FIGHT_HP = PMI.FightPlayerPM_hp,
            E_FIGHT_ENERGY = PMI.FightPlayerPM_energy,
            E_BACKPACK_WEIGHT = PMI.FightPlayerPM_backpack_currentLoad,
            E_BACKPACK_ADD_OR_REMOVE = PMI.FightPlayerPM_backpack_items,
            E_BACKPACK_UPDATE = PMI.FightPlayerPM_backpack_items_count,
            E_USE_ITEM_CHANGED = PMI.FightPlayerPM_useItem_ACK,
            E_PLAYER_STATE = PMI.FightScenePM_remotePlayers_playerState,
            E_REMOTE_PLAYER_HP = PMI.FightScenePM_remotePlayers_hp,
            E_REMOTE_PLAYER_ADD_OR_REMOVE = PMI.FightScenePM_remotePlayers,
            E_ACTIVE_WEAPON_SLOT = PMI.FightScenePM_remotePlayers_activeWeaponSlot,
            E_WEAPON_ADD = PMI.FightScenePM_remotePlayers_weaponSlot,
            E_WEAPON_UPDATE = PMI.FightScenePM_remotePlayers_weaponSlot_rid,
            E_WEAPON_AMMO = PMI.FightScenePM_remotePlayers_weaponSlot_rest_ammo,
            E_WEAPON_ACCESSORIES = PMI.FightScenePM_remotePlayers_weaponSlot_slots,
            E_EQUIPMENT_UPDATE = PMI.FightScenePM_remotePlayers_equipmentSlot_rid,
            /// <summary>
            /// Removal is keyed on the equipmentSlot collection, while E_EQUIPMENT_UPDATE is keyed
            /// on the rid field of a slot.
            /// </summary>
            E_EQUIPMENT_REMOVE = PMI.FightScenePM_remotePlayers_equipmentSlot,
            E_SPAWN_ITEM_ADD_OR_REMOVE = PMI.FightScenePM_spawnItems,
            E_SPAWN_ITEM_UPDATE = PMI.FightScenePM_spawnItems_count,
            E_SPAWN_PARCEL_ADD_OR_REMOVE = PMI.FightScenePM_spawnParcels,
            E_PARCEL_ITEM_UPDATE = PMI.FightScenePM_spawnParcels_items_count,
            E_PARCEL_ITEM_REMOVE = PMI.FightScenePM_spawnParcels_items,
            E_THROW_GRENADE_ADD_OR_REMOVE = PMI.FightScenePM_throwGrenades,
            E_DOOR_UPDATE = PMI.FightScenePM_doors,
            E_HIT = PMI.FightScenePM_hit,
            E_MARK = PMI.FightScenePM_mark,
            /// <summary>
            /// This has the same value as EventId.SYNC_EVT_SAFE_AREA_SHRINK_BEGIN.
            /// </summary>
            E_SAFE_ZONE_SHRINK_START = PMI.FightScenePM_safeZoneShrinkStart,
        }
    }
}

namespace Chiji.cache.proxy_model
{
    /// <summary>
    /// These are const ints, so they can index eventHandlers without a cast.
    /// </summary>
    public static class EventId
    {
        public const int SHOPPM_MD5_SERVER = PMI.ShopPM_shopDataMD5;
        public const int SHOPPM_GET_DATA_SERVER = PMI.ShopPM_shopData;

        /// <summary>
        /// The four safe-zone keys are separate FightScenePM fields: step, shrink start, sync and
        /// interceptSafeZone.
        /// </summary>
        public const int SYNC_START_SAFEZONE_BC_EVT = PMI.FightScenePM_safeZoneStep;
        public const int SYNC_EVT_SAFE_AREA_SHRINK_BEGIN = PMI.FightScenePM_safeZoneShrinkStart;
        public const int SYNC_EVT_SAFE_AREA_SYNC = PMI.FightScenePM_safeZoneSync;
        public const int SYNC_EVT_SAFE_AREA_RETREAT = PMI.FightScenePM_interceptSafeZone;
    }

    /// <summary>
    /// Its members mix one PlayerPM field with two MatchScenePM fields.
    /// </summary>
    public enum EProxyModelType
    {
        PLAYER_PM = PMI.PlayerPM_status,
        MATCH_SCENE_PM_FIGHTMODE = PMI.MatchScenePM_fightMode,
        MATCH_SCENE_PM_COUNTDOWN = PMI.MatchScenePM_countdown,
    }

    public enum ModuleOp
    {
        PlayerChangeTeamBroadcast = PMI.PlayerPM_redirectFightServer,
        PlayerStatusUpdate = PMI.PlayerPM_status,
        YourPlayerRechargeInfo = PMI.PlayerPM_rechargeRecord,
    }

    public enum BarreleyeOp
    {
        /// <summary>
        /// The key comes from the barreleye ProxyModelHandler instead of ProxyModelIndex, and this
        /// handler's constructor creates listeners only for ProxyModelIndex values.
        /// </summary>
        GameSystemStatus = barreleye.cache.proxy_model.ProxyModelHandler.kGameSystemPM_status,
    }

    public enum EFlow
    {
        DailyRewardsUpdate = PMI.PlayerPM_dailyRewards,
        DailyActivityUpdate = PMI.PlayerPM_dailyActivity,
    }

    /// <summary>RemoteFightPlayerPM.playerState values.</summary>
    public enum PMState
    {
        /// <summary>
        /// The explicit casts are needed because enum members cannot take another enum's value
        /// directly. Only two states are named here, and ALIVE maps to the standing state.
        /// </summary>
        DEAD = (int)PlayerState.PLAYER_ST_DEAD,
        ALIVE = (int)PlayerState.PLAYER_ST_STAND,
    }

    public enum FightScenePMEvent
    {
        /// <summary>
        /// These two values equal ProxyModelType's first two constants and
        /// ProtocalConstant.PLAYER_STATUES_FULLY_UPDATE and PLAYER_STATUES_PARTIAL_UPDATE.
        /// </summary>
        localPlayer_equipment_update = PMI.FightScenePM_remotePlayers_equipmentSlot,
        remotePlayer_equipment_update = PMI.FightScenePM_remotePlayers_equipmentSlot_rid,
    }

    public static class ProxyModelType
    {
        public const int kFightScenePMRemotePlayerEquipmentUpdate = PMI.FightScenePM_remotePlayers_equipmentSlot;
        public const int kFightScenePMRemotePlayerEquipmentUpdate_NoSkill = PMI.FightScenePM_remotePlayers_equipmentSlot_rid;
        public const int kFightSceneDoorsUpdate = PMI.FightScenePM_doors;
        public const int kFightScenePMVehiclePassengers = PMI.FightScenePM_vehicles_passengers;
        /// <summary>
        /// This is the ownerUId field of a vehicle seat, not the vehicles collection.
        /// </summary>
        public const int kFightScenePMVehicles = PMI.FightScenePM_vehicles_passengers_ownerUId;
    }

    public enum ProxyModelEvent
    {
        BombZoneStepUpdateEvent = PMI.FightScenePM_bombZoneStep,
        BombZoneDamageEvent = PMI.FightScenePM_bombDamageEvent,
    }

    public static class ProxyModelDataId
    {
        /// <summary>
        /// These are fields of a LeaderboardPM record, whose uid is built as the record's own
        /// comment gives.
        /// </summary>
        public const int leaderboard_md5_data = PMI.LeaderboardSystemPM_leaderboards_leaderboardMD5;
        public const int leaderboard_data = PMI.LeaderboardSystemPM_leaderboards_leaderboardData;
    }
}

namespace Chiji.Util
{
    public enum EProtoDef
    {
        /// <summary>
        /// This has the same value as ProxyModelUpdateEvent.ETYPE.E_PLAYER_STATE.
        /// </summary>
        PROTO_RemoteFightPlayerPM = PMI.FightScenePM_remotePlayers_playerState,
    }
}
