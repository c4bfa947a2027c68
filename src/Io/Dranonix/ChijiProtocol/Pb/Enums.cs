#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Io.Dranonix.ChijiProtocol.Pb {

  #region Enums
  /// <summary>
  /// Protobuf enum <code>Io.Dranonix.ChijiProtocol.Pb.ClientLogType</code>
  /// </summary>
  public enum ClientLogType {
    /// <summary>
    /// Zero is the proto3 default, so a message with no log-type field decodes to Default. Any real
    /// event therefore needs a non-zero number.
    /// </summary>
    [pbr::OriginalName("ClientLogType_DEFAULT")] Default = 0,
    /// <summary>
    /// Real events start at 1000. These numbers are the wire format, so changing one changes the
    /// meaning of every message already encoded with it.
    /// </summary>
    [pbr::OriginalName("PARACHUTE")] Parachute = 1000,
    [pbr::OriginalName("SAFE_ZONE_1_START_SHRINKING")] SafeZone1StartShrinking = 1001,
    [pbr::OriginalName("SAFE_ZONE_1_END_SHRINKING")] SafeZone1EndShrinking = 1002,
    [pbr::OriginalName("SAFE_ZONE_2_START_SHRINKING")] SafeZone2StartShrinking = 1003,
    [pbr::OriginalName("SAFE_ZONE_2_END_SHRINKING")] SafeZone2EndShrinking = 1004,
    [pbr::OriginalName("SAFE_ZONE_3_START_SHRINKING")] SafeZone3StartShrinking = 1005,
    [pbr::OriginalName("SAFE_ZONE_3_END_SHRINKING")] SafeZone3EndShrinking = 1006,
    [pbr::OriginalName("FIGHT_RESULT")] FightResult = 1007,
    [pbr::OriginalName("PARACHUTING_WITHIN_10_SECS")] ParachutingWithin10Secs = 1008,
    [pbr::OriginalName("PARACHUTING_WITHIN_20_SECS")] ParachutingWithin20Secs = 1009,
    [pbr::OriginalName("PARACHUTING_WITHIN_30_SECS")] ParachutingWithin30Secs = 1010,
    [pbr::OriginalName("PARACHUTING_WITHIN_40_SECS")] ParachutingWithin40Secs = 1011,
    [pbr::OriginalName("PARACHUTING_WITHIN_50_SECS")] ParachutingWithin50Secs = 1012,
    [pbr::OriginalName("PARACHUTING_WITHIN_65_SECS")] ParachutingWithin65Secs = 1013,
    [pbr::OriginalName("PARACHUTING_WITHIN_DIST_100_METERS")] ParachutingWithinDist100Meters = 1014,
    [pbr::OriginalName("PARACHUTING_WITHIN_DIST_300_METERS")] ParachutingWithinDist300Meters = 1015,
    [pbr::OriginalName("PARACHUTING_WITHIN_DIST_500_METERS")] ParachutingWithinDist500Meters = 1016,
    [pbr::OriginalName("PARACHUTING_WITHIN_DIST_750_METERS")] ParachutingWithinDist750Meters = 1017,
    [pbr::OriginalName("PARACHUTING_LANDED")] ParachutingLanded = 1018,
    [pbr::OriginalName("FIRST_TIME_MOVEMENT_BEHAVIOR")] FirstTimeMovementBehavior = 1019,
    [pbr::OriginalName("FIRST_TIME_PICKUP_GUNS")] FirstTimePickupGuns = 1020,
    /// <summary>
    /// The numbering jumps from 1020 to 1030. If a message carries a number from 1021 to 1029, the
    /// C# enum field keeps it as a bare integer that matches no name.
    /// </summary>
    [pbr::OriginalName("FIRST_TIME_PICKUP_EQUIPMENTS")] FirstTimePickupEquipments = 1030,
    [pbr::OriginalName("FIRST_TIME_PICKUP_MEDIC")] FirstTimePickupMedic = 1031,
    [pbr::OriginalName("FIRST_TIME_PICKUP_AMMO")] FirstTimePickupAmmo = 1032,
    [pbr::OriginalName("FIRST_TIME_PICKUP_SCOPE")] FirstTimePickupScope = 1033,
    [pbr::OriginalName("RECONNECT_SUCCESS")] ReconnectSuccess = 1034,
    [pbr::OriginalName("FORCE_LEAVE_FIGHT_FROM_SUPPORT_PANEL")] ForceLeaveFightFromSupportPanel = 1035,
    [pbr::OriginalName("LEAVE_FIGHT_FROM_COMMAND")] LeaveFightFromCommand = 1036,
    [pbr::OriginalName("CANCEL_FOR_RETURNING_TO_A_EXISTED_BATTLE")] CancelForReturningToAExistedBattle = 1037,
    [pbr::OriginalName("MOVEMENT_MORE_THAN_100_METERS")] MovementMoreThan100Meters = 1038,
    [pbr::OriginalName("FIRST_TIME_EQUIP_SCOPE")] FirstTimeEquipScope = 1039,
    [pbr::OriginalName("FIRST_TIME_RELOAD")] FirstTimeReload = 1040,
    [pbr::OriginalName("SHOOT_RAW")] ShootRaw = 1041,
    [pbr::OriginalName("SHOOT_WITH_SCOPE")] ShootWithScope = 1042,
    [pbr::OriginalName("SHOOT_HIT")] ShootHit = 1043,
    [pbr::OriginalName("SHOOT_HIT_WITH_SCOPE")] ShootHitWithScope = 1044,
    [pbr::OriginalName("SPRINT")] Sprint = 1045,
    [pbr::OriginalName("USE_MEDIC")] UseMedic = 1046,
    [pbr::OriginalName("USE_MEDIC_SUCCESSFULLY")] UseMedicSuccessfully = 1047,
    [pbr::OriginalName("FIRST_TIME_PICKUP_COMPONENT")] FirstTimePickupComponent = 1048,
    [pbr::OriginalName("RETURN_LOBBY_WITHIN_120_SECS")] ReturnLobbyWithin120Secs = 1049,
    [pbr::OriginalName("RETURN_LOBBY_WITHIN_285_SECS")] ReturnLobbyWithin285Secs = 1050,
    [pbr::OriginalName("RETURN_LOBBY_WITHIN_540_SECS")] ReturnLobbyWithin540Secs = 1051,
    [pbr::OriginalName("RETURN_LOBBY_WITHIN_650_SECS")] ReturnLobbyWithin650Secs = 1052,
    [pbr::OriginalName("OPEN_SCOPE")] OpenScope = 1053,
    [pbr::OriginalName("FIRST_TIME_PICKUP_GRENADE")] FirstTimePickupGrenade = 1054,
    [pbr::OriginalName("THROW_GRENADE")] ThrowGrenade = 1055,
    [pbr::OriginalName("MARK_ON_MAP")] MarkOnMap = 1056,
    [pbr::OriginalName("FORCE_PARACHUTING")] ForceParachuting = 1057,
    [pbr::OriginalName("OPEN_BIG_MAP")] OpenBigMap = 1058,
    [pbr::OriginalName("PARACHUTE_SWOOP")] ParachuteSwoop = 1059,
    [pbr::OriginalName("LOADING_RECONNECT_SUCCESS")] LoadingReconnectSuccess = 1060,
    [pbr::OriginalName("FIRST_TIME_EQUIP_COMPONENT")] FirstTimeEquipComponent = 1061,
    [pbr::OriginalName("AUTO_NAVI_RECOMMEND_SPOT")] AutoNaviRecommendSpot = 1062,
    [pbr::OriginalName("AUTO_NAVI_CUSTOM_SPOT")] AutoNaviCustomSpot = 1063,
    [pbr::OriginalName("AUTO_NAVI_RECOMMEND_CANCELED")] AutoNaviRecommendCanceled = 1064,
    [pbr::OriginalName("AUTO_NAVI_CUSTOM_CANCELED")] AutoNaviCustomCanceled = 1065,
    /// <summary>
    /// 1066 is skipped between AutoNaviCustomCanceled and NewbieStartLoading, so it is another
    /// number that no name here matches.
    /// </summary>
    [pbr::OriginalName("NEWBIE_START_LOADING")] NewbieStartLoading = 1067,
    [pbr::OriginalName("NEWBIE_END_LOADING")] NewbieEndLoading = 1068,
    [pbr::OriginalName("OPEN_SHOP_PANEL")] OpenShopPanel = 1069,
    [pbr::OriginalName("OPEN_PICTURE_GUIDE")] OpenPictureGuide = 1070,
    [pbr::OriginalName("OPEN_SETTING_PANEL")] OpenSettingPanel = 1071,
    [pbr::OriginalName("OPEN_FRIEND_PANEL")] OpenFriendPanel = 1072,
    [pbr::OriginalName("OPEN_CAREER_PANEL")] OpenCareerPanel = 1073,
    [pbr::OriginalName("ADD_FRIEND_THROUGH_SEARCH")] AddFriendThroughSearch = 1074,
    [pbr::OriginalName("ADD_FRIEND_REQUEST")] AddFriendRequest = 1075,
    [pbr::OriginalName("ADD_FRIEND_FROM_OTHERS_REQUEST")] AddFriendFromOthersRequest = 1076,
    [pbr::OriginalName("ADD_FRIEND_FROM_FIGHT_RESULT")] AddFriendFromFightResult = 1077,
    [pbr::OriginalName("OPEN_MAIL")] OpenMail = 1078,
    [pbr::OriginalName("OPEN_HELP_PANEL_FROM_LOBBY")] OpenHelpPanelFromLobby = 1079,
    [pbr::OriginalName("OPEN_ERROR_REPORT_PANEL")] OpenErrorReportPanel = 1080,
    [pbr::OriginalName("PAY_FROM_LOBBY")] PayFromLobby = 1081,
    [pbr::OriginalName("PAY_FROM_NOTIFICATION_OF_INSUFFIENT_FUND")] PayFromNotificationOfInsuffientFund = 1082,
    [pbr::OriginalName("PARACHUTE_LOCATION_SET")] ParachuteLocationSet = 1083,
    [pbr::OriginalName("OPEN_MAIL_PANEL")] OpenMailPanel = 1084,
    [pbr::OriginalName("CONFIRM_ENTER_GUIDE")] ConfirmEnterGuide = 1085,
    [pbr::OriginalName("CANCEL_ENTER_GUIDE")] CancelEnterGuide = 1086,
    [pbr::OriginalName("CONFIRM_CANCEL_ENTER_GUIDE")] ConfirmCancelEnterGuide = 1087,
    [pbr::OriginalName("CANCEL_AUTO_NAVI_AFTER_PARACHUTING")] CancelAutoNaviAfterParachuting = 1088,
    [pbr::OriginalName("OPEN_PARAHCUTE_SHOP")] OpenParahcuteShop = 1089,
    [pbr::OriginalName("OPEN_BAG_SHOP")] OpenBagShop = 1090,
    [pbr::OriginalName("OPEN_HAT_SHOP")] OpenHatShop = 1091,
    [pbr::OriginalName("BIND_SDK_ACCOUNT")] BindSdkAccount = 1092,
    [pbr::OriginalName("INVITE_FRIEND_TEAMING")] InviteFriendTeaming = 1093,
    [pbr::OriginalName("RECEIVE_FRIEND_TEAMING_REQUEST")] ReceiveFriendTeamingRequest = 1094,
    [pbr::OriginalName("CLIENT_ACCEPT_FRIEND_TEAMING")] ClientAcceptFriendTeaming = 1095,
    [pbr::OriginalName("OPEN_CHEST_SHOP")] OpenChestShop = 1096,
    /// <summary>
    /// TutorialStart, TutorialExit and TutorialEnd sit at round hundreds, and 1097 to 1099 are
    /// unused. The BuyNormalChest run then continues from 1301.
    /// </summary>
    [pbr::OriginalName("TUTORIAL_START")] TutorialStart = 1100,
    [pbr::OriginalName("TUTORIAL_EXIT")] TutorialExit = 1200,
    [pbr::OriginalName("TUTORIAL_END")] TutorialEnd = 1300,
    [pbr::OriginalName("BUY_NORMAL_CHEST")] BuyNormalChest = 1301,
    [pbr::OriginalName("BUY_ADVANCED_CHEST")] BuyAdvancedChest = 1302,
    [pbr::OriginalName("BUY_HAT_SHARD")] BuyHatShard = 1303,
    [pbr::OriginalName("BUY_BAG_SHARD")] BuyBagShard = 1304,
    [pbr::OriginalName("OPEN_REFINE_HAT_UI")] OpenRefineHatUi = 1305,
    [pbr::OriginalName("REFINE_HAT")] RefineHat = 1306,
    [pbr::OriginalName("OPEN_REFINE_BAG_UI")] OpenRefineBagUi = 1307,
    [pbr::OriginalName("REFINE_BAG")] RefineBag = 1308,
    /// <summary>
    /// From here down every member is an alias. SettlementData has the same number as FightResult
    /// (1007), so the two compare equal in C#. A switch cannot list both as case labels.
    /// Enum.ToString on 1007 may return either name, while the JSON formatter writes FIGHT_RESULT.
    /// </summary>
    [pbr::OriginalName("SETTLEMENT_DATA", PreferredAlias = false)] SettlementData = 1007,
    /// <summary>
    /// These four aliases map one-to-one onto 1070 to 1073: OpenPictureGuide, OpenSettingPanel,
    /// OpenFriendPanel and OpenCareerPanel.
    /// </summary>
    [pbr::OriginalName("ENTER_GUIDE_POLLUTION_PAGE", PreferredAlias = false)] EnterGuidePollutionPage = 1070,
    [pbr::OriginalName("ENTER_SYSTEM_SETTING_PAGE", PreferredAlias = false)] EnterSystemSettingPage = 1071,
    [pbr::OriginalName("ENTER_FRIEND_PAGE", PreferredAlias = false)] EnterFriendPage = 1072,
    [pbr::OriginalName("ENTER_CAREER_PAGE", PreferredAlias = false)] EnterCareerPage = 1073,
    /// <summary>
    /// AddFriend aliases 1075 (AddFriendRequest), not 1074. AddFriendThroughSearch has no alias.
    /// </summary>
    [pbr::OriginalName("ADD_FRIEND", PreferredAlias = false)] AddFriend = 1075,
    [pbr::OriginalName("ADD_FRIEND_FROM_VIEWING", PreferredAlias = false)] AddFriendFromViewing = 1076,
    [pbr::OriginalName("ADD_FRIEND_FORM_SETTLEMENT", PreferredAlias = false)] AddFriendFormSettlement = 1077,
    /// <summary>
    /// EnterMailPage aliases 1084 (OpenMailPanel), not 1078 (OpenMail). The aliases are not in
    /// numeric order, so check each number rather than trusting the neighbouring line.
    /// </summary>
    [pbr::OriginalName("ENTER_MAIL_PAGE", PreferredAlias = false)] EnterMailPage = 1084,
    [pbr::OriginalName("ENTER_HELP_PAGE", PreferredAlias = false)] EnterHelpPage = 1079,
    [pbr::OriginalName("ENTER_ERROR_REPORT_PAGE", PreferredAlias = false)] EnterErrorReportPage = 1080,
    [pbr::OriginalName("ENTER_RECHARGE_PAGE", PreferredAlias = false)] EnterRechargePage = 1081,
    [pbr::OriginalName("ENTER_RECHARGE_PAGE_WITHOUT_ENOUGH_CURRENCY", PreferredAlias = false)] EnterRechargePageWithoutEnoughCurrency = 1082,
    /// <summary>
    /// The order is swapped here: ClickHatMallTab is 1091 (OpenHatShop) and ClickBackpackMallTab is
    /// 1090 (OpenBagShop).
    /// </summary>
    [pbr::OriginalName("CLICK_HAT_MALL_TAB", PreferredAlias = false)] ClickHatMallTab = 1091,
    [pbr::OriginalName("CLICK_BACKPACK_MALL_TAB", PreferredAlias = false)] ClickBackpackMallTab = 1090,
    /// <summary>
    /// ClickToolTab has the same value as OpenChestShop (1096). OpenParahcuteShop (1089) has no
    /// alias.
    /// </summary>
    [pbr::OriginalName("CLICK_TOOL_TAB", PreferredAlias = false)] ClickToolTab = 1096,
    /// <summary>
    /// 1301 to 1304 alias the chest and shard purchases in order. For example, ClickMadeHatPieceBtn
    /// equals BuyHatShard at 1303.
    /// </summary>
    [pbr::OriginalName("CLICK_NORMAL_GIFT_WITHDRAW_MONEY_BTN", PreferredAlias = false)] ClickNormalGiftWithdrawMoneyBtn = 1301,
    [pbr::OriginalName("CLICK_ADVANCED_GIFT_WITHDRAW_MONEY_BTN", PreferredAlias = false)] ClickAdvancedGiftWithdrawMoneyBtn = 1302,
    [pbr::OriginalName("CLICK_MADE_HAT_PIECE_BTN", PreferredAlias = false)] ClickMadeHatPieceBtn = 1303,
    [pbr::OriginalName("CLICK_MADE_BAGPACK_PIECE_BTN", PreferredAlias = false)] ClickMadeBagpackPieceBtn = 1304,
    /// <summary>
    /// The hat and bag make-page and make-button aliases interleave. EnterHatMakePage is 1305,
    /// ClickHatMakeBtn 1306, EnterBagpackMakePage 1307 and ClickBagpackMakeBtn 1308, matching the
    /// refine members.
    /// </summary>
    [pbr::OriginalName("ENTER_HAT_MAKE_PAGE", PreferredAlias = false)] EnterHatMakePage = 1305,
    [pbr::OriginalName("ENTER_BAGPACK_MAKE_PAGE", PreferredAlias = false)] EnterBagpackMakePage = 1307,
    [pbr::OriginalName("CLICK_HAT_MAKE_BTN", PreferredAlias = false)] ClickHatMakeBtn = 1306,
    [pbr::OriginalName("CLICK_BAGPACK_MAKE_BTN", PreferredAlias = false)] ClickBagpackMakeBtn = 1308,
    /// <summary>
    /// These two alias NewbieStartLoading (1067) and NewbieEndLoading (1068).
    /// </summary>
    [pbr::OriginalName("NEWBIE_GUIDE_TEACHING_START", PreferredAlias = false)] NewbieGuideTeachingStart = 1067,
    [pbr::OriginalName("NEWBIE_GUIDE_TEACHING_END", PreferredAlias = false)] NewbieGuideTeachingEnd = 1068,
    /// <summary>
    /// 1085 to 1087 alias ConfirmEnterGuide, CancelEnterGuide and ConfirmCancelEnterGuide, in that
    /// order.
    /// </summary>
    [pbr::OriginalName("ENTER_GUIDE_MAP_CONFIRM", PreferredAlias = false)] EnterGuideMapConfirm = 1085,
    [pbr::OriginalName("ENTER_GUIDE_MAP_CANCEL", PreferredAlias = false)] EnterGuideMapCancel = 1086,
    [pbr::OriginalName("ENTER_GUIDE_MAP_CANCEL_FOR_SURE", PreferredAlias = false)] EnterGuideMapCancelForSure = 1087,
    /// <summary>
    /// UpgradePlayerAccount has the same value as BindSdkAccount (1092).
    /// </summary>
    [pbr::OriginalName("UPGRADE_PLAYER_ACCOUNT", PreferredAlias = false)] UpgradePlayerAccount = 1092,
    /// <summary>
    /// TiX, JieTiX and JiaoKH take 1093, 1094 and 1095, the same numbers as InviteFriendTeaming,
    /// ReceiveFriendTeamingRequest and ClientAcceptFriendTeaming.
    /// </summary>
    [pbr::OriginalName("TI_X", PreferredAlias = false)] TiX = 1093,
    [pbr::OriginalName("JIE_TI_X", PreferredAlias = false)] JieTiX = 1094,
    [pbr::OriginalName("JIAO_K_H", PreferredAlias = false)] JiaoKH = 1095,
    /// <summary>
    /// The reconnect aliases run 1037, 1035, 1036, out of numeric order. They equal
    /// CancelForReturningToAExistedBattle, ForceLeaveFightFromSupportPanel and
    /// LeaveFightFromCommand.
    /// </summary>
    [pbr::OriginalName("RECONNECT_CANCEL", PreferredAlias = false)] ReconnectCancel = 1037,
    [pbr::OriginalName("RECONNECT_LEAVE_FIGHT", PreferredAlias = false)] ReconnectLeaveFight = 1035,
    [pbr::OriginalName("BACK_TO_LOBBY", PreferredAlias = false)] BackToLobby = 1036,
    /// <summary>
    /// TotalTime120 to TotalTime650 share 1049 to 1052 with ReturnLobbyWithin120Secs to
    /// ReturnLobbyWithin650Secs. The number in each pair of names is the same.
    /// </summary>
    [pbr::OriginalName("TOTAL_TIME_120", PreferredAlias = false)] TotalTime120 = 1049,
    [pbr::OriginalName("TOTAL_TIME_285", PreferredAlias = false)] TotalTime285 = 1050,
    [pbr::OriginalName("TOTAL_TIME_540", PreferredAlias = false)] TotalTime540 = 1051,
    [pbr::OriginalName("TOTAL_TIME_650", PreferredAlias = false)] TotalTime650 = 1052,
  }

  /// <summary>
  /// Protobuf enum <code>Io.Dranonix.ChijiProtocol.Pb.DailyTaskType</code>
  /// </summary>
  public enum DailyTaskType {
    /// <summary>
    /// DailyTaskType runs contiguously from 0 to 9. DailytaskNone at zero is the value read when
    /// the field is absent.
    /// </summary>
    [pbr::OriginalName("DAILYTASK_NONE")] DailytaskNone = 0,
    [pbr::OriginalName("DAILYTASK_LOGIN")] DailytaskLogin = 1,
    [pbr::OriginalName("DAILYTASK_KILLPERSON")] DailytaskKillperson = 2,
    [pbr::OriginalName("DAILYTASK_SOLOFIGHT")] DailytaskSolofight = 3,
    [pbr::OriginalName("DAILYTASK_TEAMFIGHT")] DailytaskTeamfight = 4,
    [pbr::OriginalName("DAILYTASK_FIGHTRANK")] DailytaskFightrank = 5,
    [pbr::OriginalName("DAILYTASK_FIGHTMOVE")] DailytaskFightmove = 6,
    [pbr::OriginalName("DAILYTASK_FIGHTALIVETIME")] DailytaskFightalivetime = 7,
    [pbr::OriginalName("DAILYTASK_BUYCHEST")] DailytaskBuychest = 8,
    [pbr::OriginalName("DAILYTASK_ANYFIGHT")] DailytaskAnyfight = 9,
  }

  /// <summary>
  /// Protobuf enum <code>Io.Dranonix.ChijiProtocol.Pb.DropItemType</code>
  /// </summary>
  public enum DropItemType {
    /// <summary>
    /// Dropnone at zero is the default for an unset drop type. The real item kinds follow from 1 to
    /// 6 with no gaps.
    /// </summary>
    [pbr::OriginalName("DROPNONE")] Dropnone = 0,
    [pbr::OriginalName("DROPCASH")] Dropcash = 1,
    [pbr::OriginalName("DROPCHIP")] Dropchip = 2,
    [pbr::OriginalName("DROPPARACHUTEBASE")] Dropparachutebase = 3,
    [pbr::OriginalName("DROPPARACHUTE")] Dropparachute = 4,
    [pbr::OriginalName("DROPBACKPACK")] Dropbackpack = 5,
    [pbr::OriginalName("DROPHAT")] Drophat = 6,
  }

  /// <summary>
  /// Protobuf enum <code>Io.Dranonix.ChijiProtocol.Pb.EventType</code>
  /// </summary>
  public enum EventType {
    /// <summary>
    /// EventLogin is zero and there is no separate none member, so a message that omits the event
    /// type decodes as a login event.
    /// </summary>
    [pbr::OriginalName("EVENT_LOGIN")] EventLogin = 0,
    [pbr::OriginalName("EVENT_BUYCHEST")] EventBuychest = 1,
    [pbr::OriginalName("EVENT_FINISHFIGHT")] EventFinishfight = 2,
    [pbr::OriginalName("EVENT_FINISHFIGHT_AMEND")] EventFinishfightAmend = 3,
  }

  /// <summary>
  /// Protobuf enum <code>Io.Dranonix.ChijiProtocol.Pb.FightMode</code>
  /// </summary>
  public enum FightMode {
    /// <summary>
    /// TestSceneDelete is zero, so an unset fight mode reads as it. The digit in a name is not the
    /// wire value: Team2 is 2, Team4 is 3 and FishSolo is 4.
    /// </summary>
    [pbr::OriginalName("TEST_SCENE_DELETE")] TestSceneDelete = 0,
    [pbr::OriginalName("SOLO")] Solo = 1,
    [pbr::OriginalName("TEAM_2")] Team2 = 2,
    [pbr::OriginalName("TEAM_4")] Team4 = 3,
    [pbr::OriginalName("FISH_SOLO")] FishSolo = 4,
    [pbr::OriginalName("NEWBIE_GUIDE")] NewbieGuide = 5,
    [pbr::OriginalName("LOCAL_TESTSCENE")] LocalTestscene = 6,
    [pbr::OriginalName("TITAN")] Titan = 7,
    [pbr::OriginalName("CLONE_SELF_BATTLE")] CloneSelfBattle = 8,
  }

  /// <summary>
  /// Protobuf enum <code>Io.Dranonix.ChijiProtocol.Pb.GameServiceStatus</code>
  /// </summary>
  public enum GameServiceStatus {
    /// <summary>
    /// Open is zero, so a status absent from a message reads as Open, not Maintain.
    /// </summary>
    [pbr::OriginalName("OPEN")] Open = 0,
    [pbr::OriginalName("MAINTAIN")] Maintain = 1,
    /// <summary>
    /// Running aliases Open at zero, and the JSON formatter writes OPEN for it.
    /// </summary>
    [pbr::OriginalName("RUNNING", PreferredAlias = false)] Running = 0,
  }

  /// <summary>
  /// Protobuf enum <code>Io.Dranonix.ChijiProtocol.Pb.GenderType</code>
  /// </summary>
  public enum GenderType {
    /// <summary>
    /// Boy is zero, so a message with no gender field decodes as Boy.
    /// </summary>
    [pbr::OriginalName("BOY")] Boy = 0,
    [pbr::OriginalName("GIRL")] Girl = 1,
  }

  /// <summary>
  /// Protobuf enum <code>Io.Dranonix.ChijiProtocol.Pb.IgniteDAOLogType</code>
  /// </summary>
  public enum IgniteDAOLogType {
    /// <summary>
    /// Dao is the zero default. The other codes are grouped by hundreds on the prefix of their
    /// original name: 1xx PlayerStatusDAO, 2xx ClusteringNodeDAO, 3xx PlayerPortraitDAO, 401
    /// BillingInfoDAO and 5xx ChijiPlayerDAO.
    /// </summary>
    [pbr::OriginalName("DAO")] Dao = 0,
    /// <summary>
    /// Original names here are mixed-case with an underscore. The C# names turn them into
    /// PascalCase, while the exact spelling stays in the attribute.
    /// </summary>
    [pbr::OriginalName("PlayerStatusDAO_offline")] PlayerStatusDaoOffline = 101,
    [pbr::OriginalName("PlayerStatusDAO_login")] PlayerStatusDaoLogin = 102,
    [pbr::OriginalName("PlayerStatusDAO_findPlayerStatus")] PlayerStatusDaoFindPlayerStatus = 103,
    [pbr::OriginalName("PlayerStatusDAO_updateStatus")] PlayerStatusDaoUpdateStatus = 104,
    [pbr::OriginalName("PlayerStatusDAO_updateLobbyNode")] PlayerStatusDaoUpdateLobbyNode = 105,
    [pbr::OriginalName("PlayerStatusDAO_leaveFight")] PlayerStatusDaoLeaveFight = 106,
    [pbr::OriginalName("PlayerStatusDAO_online")] PlayerStatusDaoOnline = 107,
    [pbr::OriginalName("PlayerStatusDAO_playerStatus")] PlayerStatusDaoPlayerStatus = 108,
    [pbr::OriginalName("PlayerStatusDAO_updateFight")] PlayerStatusDaoUpdateFight = 109,
    [pbr::OriginalName("PlayerStatusDAO_whichLobbyNode")] PlayerStatusDaoWhichLobbyNode = 110,
    [pbr::OriginalName("PlayerStatusDAO_queryPlayerStatus")] PlayerStatusDaoQueryPlayerStatus = 111,
    [pbr::OriginalName("PlayerStatusDAO_filterOnlinePlayer")] PlayerStatusDaoFilterOnlinePlayer = 112,
    [pbr::OriginalName("PlayerStatusDAO_queryPlayerStatusByNodeId")] PlayerStatusDaoQueryPlayerStatusByNodeId = 113,
    [pbr::OriginalName("PlayerStatusDAO_queryPlayerByStatus")] PlayerStatusDaoQueryPlayerByStatus = 114,
    [pbr::OriginalName("PlayerStatusDAO_queryOnlinePlayer")] PlayerStatusDaoQueryOnlinePlayer = 115,
    [pbr::OriginalName("PlayerStatusDAO_queryOnlinePlayerCount")] PlayerStatusDaoQueryOnlinePlayerCount = 116,
    [pbr::OriginalName("PlayerStatusDAO_queryAllPlayer")] PlayerStatusDaoQueryAllPlayer = 117,
    [pbr::OriginalName("PlayerStatusDAO_queryOfflineAndExceedPlayers")] PlayerStatusDaoQueryOfflineAndExceedPlayers = 118,
    /// <summary>
    /// The "DB" in the original name became "Dbplayers" in the C# identifier. Code that matches on
    /// text should use the OriginalName spelling, not the C# name.
    /// </summary>
    [pbr::OriginalName("PlayerStatusDAO_queryNeedSaveDumpDBPlayers")] PlayerStatusDaoQueryNeedSaveDumpDbplayers = 119,
    [pbr::OriginalName("ClusteringNodeDAO_syncNodeDataToLocal")] ClusteringNodeDaoSyncNodeDataToLocal = 201,
    [pbr::OriginalName("ClusteringNodeDAO_registerNode")] ClusteringNodeDaoRegisterNode = 202,
    [pbr::OriginalName("ClusteringNodeDAO_toggle")] ClusteringNodeDaoToggle = 203,
    [pbr::OriginalName("ClusteringNodeDAO_queryBestLobbyNode")] ClusteringNodeDaoQueryBestLobbyNode = 204,
    [pbr::OriginalName("ClusteringNodeDAO_queryBestFightNode")] ClusteringNodeDaoQueryBestFightNode = 205,
    [pbr::OriginalName("ClusteringNodeDAO_queryNodes")] ClusteringNodeDaoQueryNodes = 206,
    [pbr::OriginalName("ClusteringNodeDAO_queryNode")] ClusteringNodeDaoQueryNode = 207,
    [pbr::OriginalName("ClusteringNodeDAO_removeNode")] ClusteringNodeDaoRemoveNode = 208,
    [pbr::OriginalName("PlayerPortraitDAO_insertPlayerPortraitData")] PlayerPortraitDaoInsertPlayerPortraitData = 301,
    [pbr::OriginalName("PlayerPortraitDAO_findPlayerPortrait")] PlayerPortraitDaoFindPlayerPortrait = 302,
    [pbr::OriginalName("PlayerPortraitDAO_updateNickname")] PlayerPortraitDaoUpdateNickname = 303,
    [pbr::OriginalName("PlayerPortraitDAO_updateGender")] PlayerPortraitDaoUpdateGender = 304,
    [pbr::OriginalName("PlayerPortraitDAO_updateNation")] PlayerPortraitDaoUpdateNation = 305,
    [pbr::OriginalName("PlayerPortraitDAO_nickname")] PlayerPortraitDaoNickname = 306,
    [pbr::OriginalName("PlayerPortraitDAO_nicknames")] PlayerPortraitDaoNicknames = 307,
    [pbr::OriginalName("PlayerPortraitDAO_queryNicknameLike")] PlayerPortraitDaoQueryNicknameLike = 308,
    [pbr::OriginalName("PlayerPortraitDAO_isNicknameExist")] PlayerPortraitDaoIsNicknameExist = 309,
    /// <summary>
    /// The 4xx group has only this one code, 401.
    /// </summary>
    [pbr::OriginalName("BillingInfoDAO_find")] BillingInfoDaoFind = 401,
    [pbr::OriginalName("ChijiPlayerDAO_find")] ChijiPlayerDaoFind = 501,
    [pbr::OriginalName("ChijiPlayerDAO_insertChijiPlayerData1")] ChijiPlayerDaoInsertChijiPlayerData1 = 502,
    [pbr::OriginalName("ChijiPlayerDAO_insertChijiPlayerData2")] ChijiPlayerDaoInsertChijiPlayerData2 = 503,
    [pbr::OriginalName("ChijiPlayerDAO_updateStat")] ChijiPlayerDaoUpdateStat = 504,
    [pbr::OriginalName("ChijiPlayerDAO_updateRank")] ChijiPlayerDaoUpdateRank = 505,
    [pbr::OriginalName("ChijiPlayerDAO_updateCash")] ChijiPlayerDaoUpdateCash = 506,
    [pbr::OriginalName("ChijiPlayerDAO_fetchRewardMailHistory")] ChijiPlayerDaoFetchRewardMailHistory = 507,
    [pbr::OriginalName("ChijiPlayerDAO_gainRewardMailHistory")] ChijiPlayerDaoGainRewardMailHistory = 508,
    /// <summary>
    /// 509 is skipped between ChijiPlayerDaoGainRewardMailHistory (508) and
    /// ChijiPlayerDaoEquipParachute (510).
    /// </summary>
    [pbr::OriginalName("ChijiPlayerDAO_equipParachute")] ChijiPlayerDaoEquipParachute = 510,
    [pbr::OriginalName("ChijiPlayerDAO_hasParachute")] ChijiPlayerDaoHasParachute = 511,
    [pbr::OriginalName("ChijiPlayerDAO_buyParachuteBase")] ChijiPlayerDaoBuyParachuteBase = 512,
    [pbr::OriginalName("ChijiPlayerDAO_addParachuteBase")] ChijiPlayerDaoAddParachuteBase = 513,
    [pbr::OriginalName("ChijiPlayerDAO_buyParachute")] ChijiPlayerDaoBuyParachute = 514,
    [pbr::OriginalName("ChijiPlayerDAO_addParachute")] ChijiPlayerDaoAddParachute = 515,
  }

  /// <summary>
  /// Protobuf enum <code>Io.Dranonix.ChijiProtocol.Pb.IgniteMsgType</code>
  /// </summary>
  public enum IgniteMsgType {
    /// <summary>
    /// This is the only member, so it is both the default and the one named value. Any other number
    /// decodes to an unnamed enum value.
    /// </summary>
    [pbr::OriginalName("CLUSTERING_NODE_DATA_UPDATE")] ClusteringNodeDataUpdate = 0,
  }

  /// <summary>
  /// Protobuf enum <code>Io.Dranonix.ChijiProtocol.Pb.KillByType</code>
  /// </summary>
  public enum KillByType {
    /// <summary>
    /// Weapon is zero, so a kill cause that is left unset reads as Weapon.
    /// </summary>
    [pbr::OriginalName("WEAPON")] Weapon = 0,
    [pbr::OriginalName("POISON_ZONE")] PoisonZone = 1,
    [pbr::OriginalName("BOMB_ZONE")] BombZone = 2,
    [pbr::OriginalName("FALLING")] Falling = 3,
    [pbr::OriginalName("EXPLOSION")] Explosion = 4,
    [pbr::OriginalName("DYING")] Dying = 5,
    [pbr::OriginalName("VEHICLE_EXPLOSION")] VehicleExplosion = 6,
    [pbr::OriginalName("VEHICLE_HIT")] VehicleHit = 7,
    [pbr::OriginalName("VEHICLE_LEAVE")] VehicleLeave = 8,
    [pbr::OriginalName("VEHICLE_CRASH")] VehicleCrash = 9,
    /// <summary>
    /// Normal aliases Weapon at zero. It compares equal to Weapon, and JSON output uses WEAPON.
    /// </summary>
    [pbr::OriginalName("NORMAL", PreferredAlias = false)] Normal = 0,
  }

  /// <summary>
  /// Protobuf enum <code>Io.Dranonix.ChijiProtocol.Pb.LeaderboardSectionType</code>
  /// </summary>
  public enum LeaderboardSectionType {
    /// <summary>
    /// Default is the zero value. Section1 to Section6 carry the same number as their names, 1 to
    /// 6.
    /// </summary>
    [pbr::OriginalName("LeaderboardSectionType_DEFAULT")] Default = 0,
    [pbr::OriginalName("Section1")] Section1 = 1,
    [pbr::OriginalName("Section2")] Section2 = 2,
    [pbr::OriginalName("Section3")] Section3 = 3,
    [pbr::OriginalName("Section4")] Section4 = 4,
    [pbr::OriginalName("Section5")] Section5 = 5,
    [pbr::OriginalName("Section6")] Section6 = 6,
  }

  /// <summary>
  /// Protobuf enum <code>Io.Dranonix.ChijiProtocol.Pb.LeaderboardType</code>
  /// </summary>
  public enum LeaderboardType {
    /// <summary>
    /// The values pair up by mode, with the win board odd and the kill board even. For example,
    /// Team2Win is 3 and Team2Kill is 4.
    /// </summary>
    [pbr::OriginalName("LeaderboardType_DEFAULT")] Default = 0,
    [pbr::OriginalName("SOLO_WIN")] SoloWin = 1,
    [pbr::OriginalName("SOLO_KILL")] SoloKill = 2,
    [pbr::OriginalName("TEAM2_WIN")] Team2Win = 3,
    [pbr::OriginalName("TEAM2_KILL")] Team2Kill = 4,
    [pbr::OriginalName("TEAM4_WIN")] Team4Win = 5,
    [pbr::OriginalName("TEAM4_KILL")] Team4Kill = 6,
  }

  /// <summary>
  /// Protobuf enum <code>Io.Dranonix.ChijiProtocol.Pb.LobbyStatus</code>
  /// </summary>
  public enum LobbyStatus {
    /// <summary>
    /// Success is zero, so a reply that omits the status field decodes as Success rather than an
    /// error.
    /// </summary>
    [pbr::OriginalName("SUCCESS")] Success = 0,
    [pbr::OriginalName("LOBBY_BUSY")] LobbyBusy = 1,
    [pbr::OriginalName("LOBBY_ERROR")] LobbyError = 2,
    [pbr::OriginalName("LOBBY_IP_UNSUPPORTED")] LobbyIpUnsupported = 3,
    [pbr::OriginalName("LOBBY_IP_BANNED")] LobbyIpBanned = 4,
    [pbr::OriginalName("LOBBY_MAINTANCE")] LobbyMaintance = 5,
  }

  /// <summary>
  /// Protobuf enum <code>Io.Dranonix.ChijiProtocol.Pb.MarqueePopupType</code>
  /// </summary>
  public enum MarqueePopupType {
    /// <summary>
    /// Both is the zero default, so an unset popup type means both placements.
    /// </summary>
    [pbr::OriginalName("BOTH")] Both = 0,
    [pbr::OriginalName("IN_FIGHT")] InFight = 1,
    [pbr::OriginalName("OUT_FIGHT")] OutFight = 2,
    /// <summary>
    /// All aliases Both at zero, and the JSON formatter writes BOTH.
    /// </summary>
    [pbr::OriginalName("ALL", PreferredAlias = false)] All = 0,
  }

  /// <summary>
  /// Protobuf enum <code>Io.Dranonix.ChijiProtocol.Pb.NetworkType</code>
  /// </summary>
  public enum NetworkType {
    /// <summary>
    /// Wifi is the zero default for an unset network type.
    /// </summary>
    [pbr::OriginalName("wifi")] Wifi = 0,
    /// <summary>
    /// The original name "_gprs" became Gprs with no leading underscore.
    /// </summary>
    [pbr::OriginalName("_gprs")] Gprs = 1,
    /// <summary>
    /// A C# identifier cannot start with a digit, so _3G, _4G and _5G keep a leading underscore
    /// where Gprs does not.
    /// </summary>
    [pbr::OriginalName("_3g")] _3G = 2,
    [pbr::OriginalName("_4g")] _4G = 3,
    [pbr::OriginalName("_5g")] _5G = 4,
    [pbr::OriginalName("lan")] Lan = 5,
  }

  #endregion

}

#endregion Designer generated code
