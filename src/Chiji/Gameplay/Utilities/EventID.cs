// Many files name EventID under no using line (EventManager they spell out in full): the id is reachable everywhere.
global using EventID = Chiji.Gameplay.Utilities.EventID;

namespace Chiji.Gameplay.Utilities
{
    /// <summary>
    /// Ids of the events that EventManager delivers.
    /// The values below 100 are also client-event ids (CtiClientEvent.eventID): the same number names
    /// the same action in EventType.ProcessEvent_* and EClientEventType.EVT_ELAPSED_TIME_*:
    ///   0 spawn/revive, 1 move, 2 slow move, 3 crouch, 4 grovel, 5 stand, 6 walk, 7 run, 8 sprint,
    ///   9 jump, 10 suicide, 11 look at, 12 shoot, 13 aim, 14 aim scope, 15 physical scope,
    ///   16 parachuting, 17 direct revive, 18-35 as listed here.
    /// 100-199 are kept for the gameplay client events (EClientGameplayEvent, ClientEventID, ClientEventType).
    /// The other events start at 1000.
    /// </summary>
    public enum EventID
    {
        /// <summary>
        /// Value 0 also stands for spawn/revive on the client-event side; EventManager gives it no
        /// special meaning, so a broadcast under None reaches the listeners registered under None.
        /// </summary>
        None = 0,
        EVT_MOVE = 1, // move; = EventType.ProcessEvent_Move = EClientEventType.EVT_ELAPSED_TIME_CMD_MOVE
        /// <summary>
        /// The explicit values skip 5 to 8, 10, 11 and 13 to 17; those client-event actions have no
        /// name here, though casting their number to EventID still gives a usable dictionary key.
        /// </summary>
        EVT_MOVE_SLOW = 2, // slow move
        EVT_CROUCH = 3, // = ProcessEvent_Crouch = EVT_ELAPSED_TIME_CMD_MOVE_SQUAT
        EVT_GROVEL = 4, // = ProcessEvent_Grovel = EVT_ELAPSED_TIME_CMD_MOVE_GROVEL
        EVT_JUMP = 9, // = ProcessEvent_Jump (InputHandler submits 9)
        EVT_SHOOT = 12, // = ProcessEvent_Shoot (the weapons submit 12)
        /// <summary>
        /// From 18 through 35 every number is named exactly once, so each of these converts to and
        /// from its client-event id without gaps.
        /// </summary>
        EVT_NETWORKMESSAGE = 18,
        EVT_UI_LOCK_UNLOCK = 19,
        EVT_VEHICLE_WEAPON_SHOOT = 20,
        EVT_BULLET_HIT = 21,
        /// <summary>
        /// EVT_RELOAD (22) and Weapon_Reload near the end of the list are different ids, and a
        /// listener on one is not reached by a broadcast on the other.
        /// </summary>
        EVT_RELOAD = 22,
        EVT_CHANGE_WEAPON = 23,
        EVT_NEXTWEAPON = 24,
        EVT_THROW_GRENADE = 25, // (Grenade submits 25)
        EVT_PREVWEAPON = 26,
        EVT_EQUIP_WEAPON_COMPONENT = 27,
        /// <summary>
        /// EVT_PICK_PARCEL_ITEM (28) and Send_Pick_Parcel_Item further down are separate ids, as
        /// are EVT_TOGGLE_DOOR (31) and Send_Toggle_Door.
        /// </summary>
        EVT_PICK_PARCEL_ITEM = 28,
        EVT_USE_ITEM = 29,
        EVT_DROP_ITEM = 30,
        EVT_TOGGLE_DOOR = 31,
        /// <summary>
        /// EVT_PARCHUTE (32) and the auto-numbered EVT_PARACHUTE after 1000 are separate values, so
        /// a listener on one is not reached by a broadcast on the other.
        /// </summary>
        EVT_PARCHUTE = 32,
        EVT_EQUIP_WEAPON_ATTACHMENTS = 33,
        EVT_SYNC_GRENADE = 34,
        /// <summary>
        /// 35 is the highest explicit client-event value; nothing is named between 36 and 999,
        /// which leaves the 100-199 range free as described above.
        /// </summary>
        EVT_VEHICLE_HIT = 35,

        /// <summary>
        /// The explicit 1000 restarts the numbering, and each later member without an initializer
        /// takes the previous value plus one. So Actor_Attack is 1001, and
        /// Actor_Titan_DriveState_Update, thirteenth in this group, is 1012.
        /// </summary>
        Actor_AnimEvent_Notified = 1000,
        Actor_Attack,
        Actor_CastSkill,
        Actor_CurWeapon_Changed,
        Actor_CurWeapon_Pick,
        Actor_Dead,
        Actor_Initialized,
        Actor_MotionState_Changed,
        Actor_OtherWeapon_Pick,
        Actor_PlayerState_Changed,
        Actor_Reborn,
        Actor_StayMask_Update,
        Actor_Titan_DriveState_Update,

        /// <summary>
        /// Numbering carries across the blank lines: AreaCircle_Bomb_Update continues at 1013 and
        /// AutoParachute_Enable_Changed at 1019.
        /// </summary>
        AreaCircle_Bomb_Update,
        AreaCircle_Poison_Init,
        AreaCircle_Poison_StartFlagUpdate,
        AreaCircle_Poison_Update,
        AreaCircle_RequestUpdate,
        AreaCircle_UpdateFromAreaShapeEx,

        AutoParachute_Enable_Changed,
        AutoParachute_Show_Warn,
        AutoParachute_State_Changed,

        BattleInfoPanel_Closed,
        BattleInfoPanel_Opened,

        BattleMainPanel_SupplyUse_Forecast,

        BattleMap_AirDrop_Draw,
        BattleMap_AirDrop_Erase,
        BattleMap_BigMap_Close,
        BattleMap_BigMap_Open,
        BattleMap_ClickableSignal_Draw,
        BattleMap_ClickableSignal_TryClick,
        BattleMap_CursorSignal_Flash,
        BattleMap_CursorSignal_Update,
        BattleMap_CursorType_Changed,
        BattleMap_ItemSignal_Draw,
        BattleMap_SafeSignal_Draw,
        BattleMap_WarnSignal_Draw,

        BattleProgressBar_StartProgress,
        BattleProgressBar_StopProgress,

        BattleSceneNotify,

        BattleSoundSource_Car,
        BattleSoundSource_Foot,
        BattleSoundSource_Grenade,
        BattleSoundSource_Shot,

        BattleSupportPanel_Opened,

        BattleTeamNotify,

        BattleTitanSceneNotify,

        /// <summary>
        /// These six take 1047 through 1052 and go with the panel whose widgets follow
        /// EBattleUISetWidgetType.
        /// </summary>
        BattleUISetPanel_ApplyChange,
        BattleUISetPanel_QuitBtn_Clicked,
        BattleUISetPanel_ResetBtn_Clicked,
        BattleUISetPanel_SaveBtn_Clicked,
        BattleUISetPanel_ScaleSlider_ValueChanged,
        BattleUISetPanel_SetableWidget_Down,

        BattleWeapon_OnGrenadeChanged,

        BattleWrongNotify,

        BattleWrongTextNotify,

        /// <summary>
        /// Battle_ names come after every BattleX name because '_' (95) orders after the uppercase
        /// letters; the twelve of them run from 1056 to 1067.
        /// </summary>
        Battle_Abort_AutoRun,
        Battle_CancelBtn_Clicked,
        Battle_MainClose,
        Battle_MainOpen,
        Battle_PreUnload,
        Battle_Reconnected,
        Battle_RunToggle_Update,
        Battle_SetHostPlayer,
        Battle_Start,
        Battle_Start_AutoRun,
        Battle_Stop_AutoRun,
        Battle_Widget_HideFlag,

        Camera_Update_End,

        CanStartMatch,

        CashType_Show,

        ChatPersonShow,

        ChestBuyGoldChestPop,

        ChestBuyGoldChestPop2,

        ChestBuyTimeChestPop,

        ChestFrameChange,

        ChestFrameSelected,

        ChestGetItemsPop,

        ChestItemShow,

        /// <summary>
        /// ChestItemShowPop is an alias with the same value as ChestItemShow (1078). The bus keys
        /// on the value, so it treats both names as one event, and a listener on either is reached
        /// by a broadcast on either.
        /// </summary>
        ChestItemShowPop = ChestItemShow,

        /// <summary>
        /// After an alias, the next implicit value is the alias value plus one, so
        /// ChestShopPanelOpen is 1079 and no value is skipped or reused.
        /// </summary>
        ChestShopPanelOpen,

        ChestUnlockPop,

        CloseLeaveTeamPane,

        ColliderList_ForceRefresh,

        CommonSelected,

        Continue_LobbyScene,

        CountryFlagOpen,

        CreateCharaPanel_Closed,
        CreateCharaPanel_Opened,

        DailyTime_Updated,

        /// <summary>
        /// The EVT_ group sits before Enter_ because names from 1000 on are kept in ordinal order,
        /// where 'V' sorts ahead of 'n'. Placing a new name at its sorted position raises the value
        /// of every later member by one.
        /// </summary>
        EVT_ACCEPT_FRIEND_TEAMING_INVITATION,
        EVT_ADD_FRIEND_FROM_FIGHT_RESULT,
        EVT_ADD_FRIEND_FROM_OTHERS_REQUEST,
        EVT_ADD_FRIEND_REQUEST,
        EVT_ADD_FRINED_THROUGH_SEARCH,
        EVT_AIRPLANE_BEGINFLY,
        EVT_AUTO_NAVI_CUSTOM_SPOT,
        EVT_AUTO_NAVI_RECOMMEND_SPOT,
        EVT_BIND_SDK_ACCOUNT,
        EVT_BUY_ADVANCED_CHEST,
        EVT_BUY_BAG_SHARD,
        EVT_BUY_HAT_SHARD,
        EVT_BUY_NORMAL_CHEST,
        EVT_CANCEL_AUTO_NAVI_AFTER_PARACHUTING,
        EVT_CANCEL_ENTER_GUIDE,
        EVT_CANCEL_NAVI_CUSTOM_SPOT,
        EVT_CANCEL_NAVI_RECOMMEND_SPOT,
        EVT_CONFIRM_CANCEL_ENTER_GUIDE,
        EVT_CONFIRM_ENTER_GUIDE,
        EVT_END_LOADING_NEWBIE_GUIDE,
        EVT_EQUIP_COMPONENT,
        EVT_EQUIP_SCOPE,
        EVT_FIGHT_RESULT,
        EVT_GAIN_AMMO,
        EVT_GAIN_COMPONENT,
        EVT_GAIN_EQUIPS,
        EVT_GAIN_GRENADE,
        EVT_GAIN_MEDIC,
        EVT_GAIN_SCOPE,
        EVT_GAIN_WEAPON,
        EVT_INVITE_FRIEND_TEAMING,
        EVT_LOADING_RECONNECT_SUCCESS,
        EVT_MARK_ON_MAP,
        EVT_OPEN_BAG_SHOP,
        EVT_OPEN_BIG_MAP,
        EVT_OPEN_CAREER_PANEL,
        EVT_OPEN_CHEST_SHOP,
        EVT_OPEN_ERROR_REPORT_PANEL,
        EVT_OPEN_FRIEND_PANEL,
        EVT_OPEN_HAT_SHOP,
        EVT_OPEN_HELP_PANEL_FROM_LOBBY,
        EVT_OPEN_MAIL,
        EVT_OPEN_MAIL_PANEL,
        EVT_OPEN_PARACHUTE_SHOP,
        EVT_OPEN_PICTURE_GUIDE,
        EVT_OPEN_REFINE_BAG_UI,
        EVT_OPEN_REFINE_HAT_UI,
        EVT_OPEN_SCOPE,
        EVT_OPEN_SETTING_PANEL,
        EVT_P1_END_SHRINKING,
        EVT_P1_START_SHRINKING,
        EVT_P2_END_SHRINKING,
        EVT_P2_START_SHRINKING,
        EVT_P3_END_SHRINKING,
        EVT_P3_START_SHRINKING,
        EVT_PARACHUTE,
        EVT_PARACHUTE_LANDED,
        EVT_PARACHUTE_LOCATION_SET,
        EVT_PARACHUTE_SWOOP,
        EVT_PAY_FROM_LOBBY,
        EVT_PAY_FROM_NOTIFICATION_OF_INSUFFIENT_FUND,
        EVT_RECEIVE_FRIEND_TEAMING_INVITATION,
        EVT_RECONNECTED,
        EVT_REFINE_BAG,
        EVT_REFINE_HAT,
        EVT_SHOOT_HIT,
        EVT_SHOOT_WITH_SCOPE,
        EVT_SHOOT_WITH_SCOPE_AND_HIT,
        EVT_SPRINT,
        EVT_START_LOADING_NEWBIE_GUIDE,
        EVT_SUCCESSFULLY_USE_MEDIC,
        EVT_TUTORIAL_EXIT_STEP,
        EVT_TUTORIAL_STEP,
        EVT_USE_MEDIC,

        Enter_AreaTrigger,
        Enter_Battle,
        Enter_Lobby,

        Equipment_Init,

        EventPanel_Closed,

        Exit_Battle,
        Exit_Lobby,

        FirstRechargePanelOpen,

        FlagHasSelected,

        FriendChatSelect,

        FriendDataChange,

        FriendPanelClose,

        FriendPanelOpen,

        GameStage_Changed,

        GetItemDialog_Closed,

        GetTeamInvitate,

        GuideBefore,

        GuideByArea,

        GuideByArrow,

        GuideByCircle,

        GuideByDir,

        GuideByMask,

        GuideByPanel,

        GuideByTextBox,

        GuidePanel_Closed,
        /// <summary>
        /// Each Closed/Opened pair is two separate ids, and Closed takes the lower value only
        /// because it sorts first.
        /// </summary>
        GuidePanel_Opened,

        GuideReset,

        GuideReturn,

        GuideToNext,

        HeroSelected,

        HeroSelectedUpdate,

        HeroSkillSelected,

        HeroSkillSetPanel,

        HostActor_GrenedePath_Hide,
        HostActor_GrenedePath_Show,
        HostActor_HandleAid,
        HostActor_HandleDoor,
        HostActor_HandleDrive,
        HostActor_HandleGetOn,
        HostActor_MoveLimit_Update,
        HostActor_Parachute_End,
        HostActor_VehicleState_Update,
        HostActor_WeaponComponent_Update,
        HostActor_Weapon_Update,

        InvitationDataChange,

        InviteFriendToTeam,

        /// <summary>
        /// Each joystick kind has a DragUpdate, StateChanged and ValidChanged member in that order.
        /// Joystick_Enable and Joystick_Force_Cancel sit between kinds only because of name order,
        /// so adding a joystick kind renumbers every event after it.
        /// </summary>
        Joystick_Alarm_DragUpdate,
        Joystick_Alarm_StateChanged,
        Joystick_Alarm_ValidChanged,
        Joystick_Camera_DragUpdate,
        Joystick_Camera_StateChanged,
        Joystick_Camera_ValidChanged,
        Joystick_Enable,
        Joystick_Eye_DragUpdate,
        Joystick_Eye_StateChanged,
        Joystick_Eye_ValidChanged,
        Joystick_Force_Cancel,
        Joystick_Grenede_DragUpdate,
        Joystick_Grenede_StateChanged,
        Joystick_Grenede_ValidChanged,
        Joystick_Move_DragUpdate,
        Joystick_Move_StateChanged,
        Joystick_Move_ValidChanged,
        Joystick_Shoot_DragUpdate,
        Joystick_Shoot_StateChanged,
        Joystick_Shoot_ValidChanged,
        Joystick_TitanShoot_DragUpdate,
        Joystick_TitanShoot_StateChanged,
        Joystick_TitanShoot_ValidChanged,
        Joystick_Watch_DragUpdate,
        Joystick_Watch_StateChanged,
        Joystick_Watch_ValidChanged,

        LanguageChooseOpen,

        LoadFinished,

        LoadProgressUpdate,

        /// <summary>
        /// Start and stop are two ids, and the bus matches only the exact id, so a listener wanting
        /// both must register for each.
        /// </summary>
        LobbyPanel_StartMatch,
        LobbyPanel_StopMatch,

        LobbyTopHeadShot,

        Lobby_Reconnected,

        LoginPanel_SelectServBtn_Clicked,
        LoginPanel_ServerCell_Selected,

        MailBox_Closed,
        MailBox_Opened,

        MailCellSelected,

        MailRewardGet,

        MailRewardShow,

        MatchRootChange,

        MonthCardPanelOpen,

        MsgBox_Btn_Clicked,
        MsgBox_MessageListener_Opened,

        NoticePanel_ConfirmBtn_Clicked,
        NoticePanel_FacebookBtn_Clicked,
        NoticePanel_RefreshBtn_Clicked,
        NoticePanel_ServerList_Updated,

        OnReconnection_Request,

        OpenInvititePanel,

        OpenLeaveTeamPane,

        OpenUpGradeGate,

        OpenUpGradePanel,

        PackPanel_CancelBtn_Clicked,
        PackPanel_Closed,
        PackPanel_ConfirmBtn_Clicked,
        PackPanel_DropBtn_Clicked,
        PackPanel_Item_SelectClear,
        PackPanel_Item_Selected,
        PackPanel_Opened,

        Pack_CurWeightChanged,
        Pack_MaxWeightChanged,
        Pack_Weight_RequestUpdate,

        Pick_Package_Selected,

        QueryAFriend,

        QuickSupply_Selected,
        QuickSupply_Used,

        RechargePanel_Opened,

        RefressRechargeList,

        SelectFlag,

        Send_Pick_Item,
        Send_Pick_Parcel_Item,
        Send_Toggle_Door,

        SettingPanel_Closed,
        SettingPanel_Opened,

        SettlementPanel_AddFrinedMode,
        SettlementPanel_Closed,
        SettlementPanel_ComplainMode,
        SettlementPanel_ComplainPanel_RequestOpen,
        SettlementPanel_Complain_Successfully,
        SettlementPanel_Opened,

        Settlement_Quit,
        Settlement_Ready,

        ShopPanel_BuyPanel_Opened,
        ShopPanel_CashType_Selected,
        ShopPanel_Check_Update,
        ShopPanel_Item_Equiped,
        ShopPanel_Item_Owned,
        ShopPanel_Item_Selected,
        ShopPanel_Opened,
        ShopPanel_SubType_Selected,
        ShopPanel_Type_Index,
        ShopPanel_Type_Selected,

        SignPanel_Sign,

        SupportPanel_Opened,

        TeamMateChange,

        Titan_Weapon_Update,

        UpGradeSelected,

        UpGradeSelectedNext,

        Watch_Next_Teammate,

        Weapon_Init,
        /// <summary>
        /// Weapon_Reload is the last and highest value; a new name sorting after it takes the next
        /// value, and one sorting before it shifts Weapon_Reload up.
        /// </summary>
        Weapon_Reload,
    }
}
