using CC = io.dranonix.chiji_protocol.ChijiChannel;
using CH = io.dranonix.common_protocol.Channel;
using PMI = Chiji.cache.proxy_model.ProxyModelIndex;

// The message ids (channels) that the code names in its own words. Each is the number of its channel in
// io.dranonix.chiji_protocol.ChijiChannel or io.dranonix.common_protocol.Channel, so that one message has one id.

namespace Chiji.Network
{
    /// <summary>Lobby connection: login, time sync and direct replies (and the PlayerPM arrival key).</summary>
    public enum NetProtocol
    {
        E_LOBBY_LOGIN = (int)CC.E_LOBBY_LOGIN,
        E_TIME_SYNC_START = (int)CH.E_START_SYNC_TIME,
        E_TIME_SYNC = (int)CH.E_SYNC_TIME,
        E_TIME_SYNC_END = (int)CH.E_PING_TIME,
        E_M_CHARGE_RESULT = (int)CC.E_RECHARGE_CHECK,
        QUERY_PLAYER_BY_UID_ACK = (int)CC.E_QUERY_PLAYER_BY_UID,
        E_SDK_BIND_SDK_NOTIFICATION = (int)CC.E_SDK_BIND,
        E_EQUIPMENT = (int)CC.E_DEVICE_DATA,

        // proxy-model keys: the PlayerPM has arrived
        EVENT_PLAYER_PROXY_MODEL = PMI.PlayerPM,
        EVENT_PLAYYER_INIT_MODEL = PMI.PlayerPM,
    }

    /// <summary>Battle connection, also understood by the in-process tutorial server.</summary>
    public enum MessageID
    {
        E_FETCH_FIGHT_SCENE = (int)CC.E_FETCH_FIGHT_SCENE,
        E_C2S_CMD = (int)CC.E_CMD2,
        E_C2S_ENTITY_SYNC = (int)CC.E_CMD1,
    }

    /// <summary>The tutorial's request for its scene.</summary>
    public enum ServiceType
    {
        EvExtraPlay = (int)CC.E_FETCH_FIGHT_SCENE,
    }

    /// <summary>Lobby-panel requests about the battle.</summary>
    public enum LobbyOp
    {
        FetchFightSceneRequest = (int)CC.E_FETCH_FIGHT_SCENE,
        MatchConfirmRequest = (int)CC.E_MATCH_CONFIRM,
        // giving up a running battle, sent to the lobby
        ReconnectGiveup = (int)CC.E_LEAVE_FIGHT,
        // back in the lobby after a lobby reconnection
        SetReconnectComplete = (int)CC.E_BACK_TO_LOBBY,
    }

    public enum IDConstants
    {
        CM_IWANT_FIGHT = (int)CC.E_I_WANT_FIGHT,
        CM_FETCH_MAIL_DATA = (int)CC.E_FETCH_REWARD_MAIL_DATA,
    }

    public static class ProtocolId
    {
        public const int ProtoGetdailyreward = (int)CC.E_GETDAILYREWARD;
        public const int ProtoGetdailytaskactivity = (int)CC.E_GETDAILYTASKACTIVITY;
        public const int FETCH_LEADERBOARD_DATA = (int)CC.E_FETCH_LEADERBOARD_DATA;
    }

    /// <summary>Battle connection: snapshots and time sync.</summary>
    public enum Packets
    {
        PING = (int)CH.E_RAKNET_START_SYNC_TIME,
        PONG = (int)CH.E_RAKNET_SYNC_TIME,
        RTT_OK = (int)CH.E_RAKNET_PING_TIME,
        SNAPSHOT_SYNC = (int)CC.E_CMD1_SYNC,
        SNAPSHOT_ACK = (int)CC.E_SNAPSHOT_ACK,
    }

    public enum MsgType
    {
        WatchFight = (int)CC.E_WATCH_FIGHT,
    }

    public enum ClientProtocol
    {
        C2SPingReady = (int)CC.E_LOADING_END,
    }

    public enum CtiNetworkCommand
    {
        CTI_MSG_USER_DATA_C2S = (int)CC.E_CMD1,
    }

    public enum E_MESSAGES
    {
        E_SYNC_TIME = (int)CH.E_SYNC_TIME,
    }
}

namespace ChijiProtocol
{
    public static class Lobby
    {
        public const int PurchaseShopItem = (int)CC.E_PURCHASE_SHOP_ITEM;
    }

    public static class Fight
    {
        public const int CMD = (int)CC.E_CMD2;
        public const int CMD3Log = (int)CC.E_CMD3;
        public const int CMD4 = (int)CC.E_CMD4;
    }
}

namespace CTI
{
    public enum CTICommandDefine
    {
        CTID_COMMAND_FETCH_SHOPPM_DATA_REQ = (int)CC.E_FETCH_SHOP_DATA,
        CTID_COMMAND_EQUIPPARACHUTE_REQ = (int)CC.E_EQUIP_PARACHUTE,
        CTID_COMMAND_EQUIPHAT_REQ = (int)CC.E_EQUIP_HAT,
        CTID_COMMAND_EQUIPBACKPACK_REQ = (int)CC.E_EQUIP_BACKPACK,
        CTID_COMMAND_SWITCHSKILL_REQ = (int)CC.E_AGENT_SWITCHSKILL,
        CTID_COMMAND_SWITCHAGENT_REQ = (int)CC.E_AGENT_SWITCH,
    }
}

namespace matches
{
    public enum Msg2sMsgTy
    {
        C_REPORT_PARAM = (int)CC.E_REPORT,
    }
}

namespace io.dranonix.chiji.fbs
{
    /// <summary>A request id, and proxy-model keys of PlayerPM.dailyTasks.</summary>
    public enum MessageId
    {
        CtLoCharecterCreateC = (int)CC.E_CREATE_CHARACTER,

        PmCtDailyTaskUpdate = PMI.PlayerPM_dailyTasks_status,
        PmCtDailyTaskAdd = PMI.PlayerPM_dailyTasks,
        PmCtDailyTaskDel = PMI.PlayerPM_dailyTasks_count,
    }
}

namespace Io.Dranonix.ChijiProtocol.Pb
{
    /// <summary>Friend and mail requests (message ids) and friend/team proxy-model keys.</summary>
    public static class _PbType
    {
        public const int GAIN_REWARD_MAIL = (int)CC.E_GAIN_REWARD_MAIL;
        public const int CLICK_ADD_FRIEND_FROM_OTHERS = (int)CC.E_ADD_FRIEND;
        public const int REMOVE_FRIEND = (int)CC.E_REMOVE_FRIEND;
        public const int REMOVE_INVITATION = (int)CC.E_REMOVE_INVITATION;
        public const int TEAM_INVITATION = (int)CC.E_TEAM_INVITATION;

        public const int CS_SNS_DATA_UPDATE = PMI.SNSDataPM;
        public const int CS_SNS_FRIEND_UPDATE = PMI.SNSDataPM_friends;
        public const int CS_INVITATION_UPDATE = PMI.SNSDataPM_invitation;
        public const int CS_SNS_FRIEND_STATUS_UPDATE = PMI.SNSDataPM_friends_status;
        public const int SC_TEAM_INVITATION = PMI.TeamPM_teamInvitationTrigger;
        public const int SC_TEAM_INVITE_RESULT = PMI.TeamPM_teamInvitationResultTrigger;
    }
}
