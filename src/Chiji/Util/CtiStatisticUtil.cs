/*
 * Collects client-side gameplay and lobby statistics and sends each one as a record packet, over
 * either the in-battle async client or the lobby client. Init subscribes one handler per game
 * event. Most in-battle handlers keep a one-shot flag, so their record goes out only the first
 * time per fight, while lobby and UI handlers send on every event. BeginFight must run before
 * in-battle records are sent: it either resets the flags for a new fight id or restores them from
 * PlayerPrefs when the same fight id returns, and it starts the battle timer. Update, called while
 * a battle lasts, resolves the host player, detects movement away from the landing point and
 * flushes PlayerPrefs. EndFight sends the exit reason and a total-time bucket, then closes the
 * battle gate.
 */
using UnityEngine;
using Chiji.Network;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Game.Player;
using System;
using Chiji.Game;


namespace Chiji.Util
{
    /// <summary>
    /// 统计类,负责收集统计数据.
    /// </summary>
    public class CtiStatisticUtil : Singleton<CtiStatisticUtil>
    {
        /// <summary>
        /// Id of the fight that the flags belong to. BeginFight compares the incoming id with the
        /// copy persisted under "StatistCache_FightUid" to tell a fresh fight from a rejoin of the
        /// same one.
        /// </summary>
        string m_fightUUid;
        /// <summary>
        /// Measures time since BeginFight reset and started it. elapsedTimeInSecs reads it for the
        /// parachute-timing and total-time buckets, and EndFight stops it.
        /// </summary>
        CtiStopWatch m_battleTimer;
        /// <summary>
        /// Gate for the battle, true from BeginFight until EndFight. While it is false,
        /// SendClientLog drops records and Update does nothing, so in-battle events that arrive
        /// outside a fight are not logged.
        /// </summary>
        bool m_battleLasted;
        /// <summary>
        /// Host foot position at the moment of parachuting. It is restored from PlayerPrefs on a
        /// rejoin, and OnParachuteLanded measures drift from it.
        /// </summary>
        Vector3 m_parachutePos;
        /// <summary>
        /// Host foot position on landing, from which Update measures later movement. It is
        /// Vector3.zero after a fresh LoadSettings until OnParachuteLanded sets it.
        /// </summary>
        Vector3 m_landedPoint;
        /// <summary>
        /// Host player entity. Update fills it lazily, and it is cleared on a new fight id and in
        /// EndFight. Both parachute handlers return early while it is null.
        /// </summary>
        CtiAbstractPlayer m_host;
        int m_battleElapsedTime;

        /// <summary>
        /// Reason passed to EndFight. The first three each send their own record there;
        /// E_REASON_FORCE sends no reason record, only the time bucket.
        /// </summary>
        public enum EEndFightReason
        {
            E_REASON_RETURN_TO_LOBBY,
            E_REASON_LEAVE_FIGHT,
            E_REASON_CANCEL_RECONNECT,
            E_REASON_FORCE
        }

        /// <summary>
        /// One-shot flags of the current fight. Each ordinal is both an index into arrFlags and a
        /// bit position in the int mask saved under "StatistCache". The 32 entries fill every bit
        /// of the int. A 33rd would not fit: C# masks int shift counts to five bits, so 1 &lt;&lt;
        /// 32 equals 1 and the new entry would alias bit 0. Reordering entries changes which saved
        /// bit restores which flag.
        /// </summary>
        enum EFlag
        {
            E_FLG_HAS_MOVEMENT,
            E_FLG_HAS_MOVEMENT_MORE_THAN_100_METERS,

            E_FLG_PICKED_WEAPON,
            E_FLG_PICKED_EQUIPS,
            E_FLG_PICKED_MEDICS,
            E_FLG_PICKED_SCOPE,
            E_FLG_PICKED_AMMO,
            E_FLG_RELOAD,
            E_FLG_PICKED_COMPONENT,
            E_FLG_EQUIPED_SCOPE,

			E_FLG_P1_START_SHRINKING,
            E_FLG_P2_START_SHRINKING,
            E_FLG_P3_START_SHRINKING,
            E_FLG_P1_END_SHRINKING,
            E_FLG_P2_END_SHRINKING,
            E_FLG_P3_END_SHRINKING,

            E_FLG_SPRINT,

            E_FLG_SUCCESSFULLY_USE_MEDIC,

            E_FLG_PICKED_GRENADE,
            E_FLG_MARK_ON_MAP,

            E_FLG_ON_PARACHUTE_BUTTON_PUSHED,

            E_FLG_OPEN_BIG_MAP,
            E_FLG_PARACHUTE_SWOOP,
            E_FLG_FIRST_TIME_EQUIP_COMPONENT,

            E_FLG_AUTO_NAVI_RECOMMEND_SPOT,
            E_FLG_AUTO_NAVI_CUSTOM_SPOT,
            E_FLG_AUTO_NAVI_CANCEL_RECOMMEND_SPOT,
            E_FLG_AUTO_NAVI_CANCEL_CUSTOM_SPOT,

            E_FLG_SHOOT,
            E_FLG_SHOOT_HIT,
            E_FLG_SHOOT_WITH_SCOPE,
            E_FLG_SHOOT_WITH_SCOPE_HIT,

            // @ 预留

            num
        };

        /// <summary>
        /// Second set of one-shot flags, kept in arrFlags1 and read back from the "StatistCache1"
        /// mask on a rejoin. Its properties index by enum cast rather than by a literal.
        /// </summary>
        enum EFlag1
        {
            E_FLG_PARACHUTE_LOCATION_SET,
            E_FLG_CANCEL_AUTO_NAVI_AFTER_PARACHUTING,
            num
        }

        /// <summary>
        /// Sized by each enum's num sentinel, so adding an entry grows the array. Both arrays start
        /// all false and are cleared again by LoadSettings(false).
        /// </summary>
        bool[] arrFlags = new bool[(int)(EFlag.num)];
        bool[] arrFlags1 = new bool[(int)(EFlag1.num)];

        /// <summary>
        /// The properties below index arrFlags by literal, so each literal must equal the ordinal
        /// of the matching EFlag entry; hasMovement uses 0 because E_FLG_HAS_MOVEMENT comes first.
        /// Inserting an EFlag entry without renumbering leaves every later property pointing at the
        /// wrong slot and the wrong saved bit.
        /// </summary>
        bool hasMovement
        {
            get { return arrFlags[0]; }
            set { arrFlags[0] = value; }
        }

        bool hasMovementMoreThan100Meters
        {
            get { return arrFlags[1]; }
            set { arrFlags[1] = value; }
        }

        bool pickedWeapon
        {
            get { return arrFlags[2]; }
            set { arrFlags[2] = value; }
        }

        bool pickedEquips
        {
            get { return arrFlags[3]; }
            set { arrFlags[3] = value; }
        }

        bool pickedMedics
        {
            get { return arrFlags[4]; }
            set { arrFlags[4] = value; }
        }

        bool pickedScope
        {
            get { return arrFlags[5]; }
            set { arrFlags[5] = value; }
        }

        bool pickedAmmo
        {
            get { return arrFlags[6]; }
            set { arrFlags[6] = value; }
        }

        bool reload
        {
            get { return arrFlags[7]; }
            set { arrFlags[7] = value; }
        }

        bool pickedComponent
        {
            get { return arrFlags[8]; }
            set { arrFlags[8] = value; }
        }

        bool equipedScope
        {
            get { return arrFlags[9]; }
            set { arrFlags[9] = value; }
        }

		bool P1StartShrink
        {
            get { return arrFlags[10]; }
            set { arrFlags[10] = value; }
        }

        bool P2StartShrink
        {
            get { return arrFlags[11]; }
            set { arrFlags[11] = value; }
        }

        bool P3StartShrink
        {
            get { return arrFlags[12]; }
            set { arrFlags[12] = value; }
        }

        bool P1EndShrink
        {
            get { return arrFlags[13]; }
            set { arrFlags[13] = value; }
        }

        bool P2EndShrink
        {
            get { return arrFlags[14]; }
            set { arrFlags[14] = value; }
        }

        bool P3EndShrink
        {
            get { return arrFlags[15]; }
            set { arrFlags[15] = value; }
        }

        bool hasSprint
        {
            get { return arrFlags[16]; }
            set { arrFlags[16] = value; }
        }

        bool hasSuccessfullyUseMedic
        {
            get { return arrFlags[17]; }
            set { arrFlags[17] = value; }
        }

        bool pickGrenade
        {
            get { return arrFlags[18]; }
            set { arrFlags[18] = value; }
        }

        bool hasMarkOnMap
        {
            get { return arrFlags[19]; }
            set { arrFlags[19] = value; }
        }

        /// <summary>
        /// Public, so it can be read or set outside this class. OnParachute reads it to choose
        /// between a voluntary and a forced parachute record, and to decide whether to send a
        /// timing bucket.
        /// </summary>
        public bool hasPushedParachuteButton
        {
            get { return arrFlags[20]; }
            set { arrFlags[20] = value; }
        }

        public bool hasOpenBigMap
        {
            get { return arrFlags[21]; }
            set { arrFlags[21] = value; }
        }

        public bool hasParachuteSwoop
        {
            get { return arrFlags[22]; }
            set { arrFlags[22] = value; }
        }

        public bool hasEquipComponent
        {
            get { return arrFlags[23]; }
            set { arrFlags[23] = value; }
        }

        /// <summary>
        /// The four auto-navigation flags are public like those above. Each is also set by its own
        /// handler the first time that handler's event fires, which blocks any later record of that
        /// kind in the fight.
        /// </summary>
        public bool hasAutoNaviRecommendSpot
        {
            get { return arrFlags[24]; }
            set { arrFlags[24] = value; }
        }

        public bool hasAutoNaviCustomSpot
        {
            get { return arrFlags[25]; }
            set { arrFlags[25] = value; }
        }

        public bool hasCanceledAutoNaviRecommendSpot
        {
            get { return arrFlags[26]; }
            set { arrFlags[26] = value; }
        }

        public bool hasCanceledAutoNaviCustomSpot
        {
            get { return arrFlags[27]; }
            set { arrFlags[27] = value; }
        }

        bool hasShoot
        {
            get { return arrFlags[28]; }
            set { arrFlags[28] = value; }
        }

        bool hasShootHit
        {
            get { return arrFlags[29]; }
            set { arrFlags[29] = value; }
        }

        bool hasShootWithScope
        {
            get { return arrFlags[30]; }
            set { arrFlags[30] = value; }
        }

        bool hasShootWithScopeHit
        {
            get { return arrFlags[31]; }
            set { arrFlags[31] = value; }
        }


        /// <summary>
        /// Backed by arrFlags1, so its saved value comes only from the "StatistCache1" mask, not
        /// from the main one.
        /// </summary>
        bool hasAutoParachuteLocationSet
        {
            get { return arrFlags1[(int)EFlag1.E_FLG_PARACHUTE_LOCATION_SET]; }
            set { arrFlags1[(int)EFlag1.E_FLG_PARACHUTE_LOCATION_SET] = value; }
        }

        bool hasCancelNaviAfterParachuting
        {
            get { return arrFlags1[(int)EFlag1.E_FLG_CANCEL_AUTO_NAVI_AFTER_PARACHUTING]; }
            set { arrFlags1[(int)EFlag1.E_FLG_CANCEL_AUTO_NAVI_AFTER_PARACHUTING] = value; }
        }

        /// <summary>
        /// Restores the fight's statistics state on a rejoin, or clears it for a new fight. With
        /// reconnection true, it unpacks each saved int mask bit by bit into its flag array and
        /// parses the stored jump and landing points. With false, it zeroes every flag and both
        /// points and deletes the two mask keys.
        /// </summary>
        void LoadSettings(bool reconnection)
        {
            if (reconnection == true)
            {
                // A missing key yields 0, so every flag stays false. Example: mask 5 (binary 101)
                // sets bits 0 and 2, which restores hasMovement and pickedWeapon and clears all
                // the others.
                int mask = PlayerPrefs.GetInt("StatistCache", 0);
                for (int i = 0; i < (int)(EFlag.num); ++i)
                {
                    // The int is shifted before it is widened to long. For bit 31 the arithmetic
                    // shift gives a negative value, yet masking with 1 still yields 1, so the last
                    // flag restores correctly.
                    long test = mask >> i;
                    test = test & 1;
                    this.arrFlags[i] = test == 0 ? false : true;
                }

                mask = PlayerPrefs.GetInt("StatistCache1", 0);
                for (int i = 0; i < (int)(EFlag1.num); ++i)
                {
                    long test = mask >> i;
                    test = test & 1;
                    this.arrFlags1[i] = test == 0 ? false : true;
                }

                // Points are stored as "x:y:z" by the parachute handlers. An empty string, which
                // BeginFight writes for a new fight, skips parsing and leaves the field as it is.
                // A string with fewer than three parts or a non-numeric part makes Split indexing
                // or float.Parse throw.
                string keyString = PlayerPrefs.GetString("StatistCache_parachutePoint");
                if (string.IsNullOrEmpty(keyString) == false)
                {
                    string[] arr = keyString.Split(':');
                    m_parachutePos.x = float.Parse(arr[0]);
                    m_parachutePos.y = float.Parse(arr[1]);
                    m_parachutePos.z = float.Parse(arr[2]);
                }

                keyString = PlayerPrefs.GetString("StatistCache_landedPoint");
                if (string.IsNullOrEmpty(keyString) == false)
                {
                    string[] arr = keyString.Split(':');
                    m_landedPoint.x = float.Parse(arr[0]);
                    m_landedPoint.y = float.Parse(arr[1]);
                    m_landedPoint.z = float.Parse(arr[2]);
                }
            }
            else
            {
                // New fight: every flag is cleared, so each one-shot record can be sent once more.
                for (int i = 0; i < (int)(EFlag.num); ++i)
                {
                    this.arrFlags[i] = false;
                }

                for (int i = 0; i < (int)(EFlag1.num); ++i)
                {
                    this.arrFlags1[i] = false;
                }

                // Deleting the masks keeps a later rejoin from restoring flags of a previous
                // fight. BeginFight has already blanked the point strings before calling here.
                if (PlayerPrefs.HasKey("StatistCache") == true)
                {
                    PlayerPrefs.DeleteKey("StatistCache");
                }

                if (PlayerPrefs.HasKey("StatistCache1") == true)
                {
                    PlayerPrefs.DeleteKey("StatistCache1");
                }

                m_landedPoint = Vector3.zero;
                m_parachutePos = Vector3.zero;
            }
            return;
        }

        /// <summary>
        /// Packs arrFlags into an int, with bit i standing for flag i, and stores it under
        /// "StatistCache". SendClientLogInternal calls it after every record, so each one-shot flag
        /// set just before a send is in the mask. Example: only pickedWeapon (index 2) and reload
        /// (index 7) set gives 4 | 128 = 132.
        /// </summary>
        void SaveSettings()
        {
            int mask = 0;
            for (int i = 0; i < (int)(EFlag.num); ++i)
            {
                if (this.arrFlags[i] == true)
                {
                    // At i = 31 this sets the sign bit, so a mask holding the last flag is
                    // negative. LoadSettings reads it back through the same shift-and-mask.
                    mask = mask | (1 << i);
                }
            }
            PlayerPrefs.SetInt("StatistCache", mask);
            return;
        }


		/// <summary>
		/// Subscribes each statistics handler to its event after the base singleton init. Every
		/// registration here has a matching RemoveListener in UnInit with the same delegate and
		/// type argument, so a new entry needs both.
		/// </summary>
		public override void Init()
		{
			base.Init();

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_PARACHUTE, OnParachute);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_PARACHUTE_LANDED, OnParachuteLanded);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_RECONNECTED, OnReconnected);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_GAIN_WEAPON, OnPickWeapon);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_GAIN_AMMO, OnPickAmmo);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_GAIN_SCOPE, OnPickScope);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_GAIN_MEDIC, OnPickMedic);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_GAIN_COMPONENT, OnPickComponent);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_GAIN_EQUIPS, OnPickEquipments);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_RELOAD, OnReload);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_EQUIP_SCOPE, OnEquipScope);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_SHOOT_WITH_SCOPE, OnShootWithScope);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_SHOOT_WITH_SCOPE_AND_HIT, OnShootWithScopeAndHit);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_SHOOT, OnShoot);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_SHOOT_HIT, OnShootHit);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_SPRINT, OnSprint);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_USE_MEDIC, OnUseMedic);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_SUCCESSFULLY_USE_MEDIC, OnUseMedicSuccessfully);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_FIGHT_RESULT, OnFightResult);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_P1_START_SHRINKING, OnP1StartShrink);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_P2_START_SHRINKING, OnP2StartShrink);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_P3_START_SHRINKING, OnP3StartShrink);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_P1_END_SHRINKING, OnP1EndShrink);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_P2_END_SHRINKING, OnP2EndShrink);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_P3_END_SHRINKING, OnP3EndShrink);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_GAIN_GRENADE, OnPickGrenade);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_OPEN_SCOPE, OnOpenScope);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_MARK_ON_MAP, OnMarkOnMap);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_THROW_GRENADE, OnThrowGrenade);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_OPEN_BIG_MAP, OnOpenBigMap);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_PARACHUTE_SWOOP, OnParachuteSwoop);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_LOADING_RECONNECT_SUCCESS, OnLoadingReconnectSuccessfully);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_EQUIP_COMPONENT, OnEquipComponent);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_AUTO_NAVI_RECOMMEND_SPOT, OnAutoNaviRecommendSpot);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_AUTO_NAVI_CUSTOM_SPOT, OnAutoNaviCustomSpot);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_CANCEL_NAVI_RECOMMEND_SPOT, OnCancelAutoNaviRecommendSpot);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_CANCEL_NAVI_CUSTOM_SPOT, OnCancelAutoNaviCustomSpot);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_START_LOADING_NEWBIE_GUIDE, OnNewBieGuideBeginLoad);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_END_LOADING_NEWBIE_GUIDE, OnNewBieGuideFinishLoad);

            // These two events carry an int step index, so they use the generic overload and are
            // removed with RemoveListener<int>.
            Gameplay.Utilities.EventManager.instance.RegisterListener<int>(EventID.EVT_TUTORIAL_STEP, OnTutorialStep);
            Gameplay.Utilities.EventManager.instance.RegisterListener<int>(EventID.EVT_TUTORIAL_EXIT_STEP, OnTutorialExitStep);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_OPEN_PICTURE_GUIDE, OnOpenPictureGuide);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_OPEN_SETTING_PANEL, OnOpenSettingPanel);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_OPEN_FRIEND_PANEL, OnOpenFriendPanel);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_OPEN_CAREER_PANEL, OnOpenCareerPanel);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_ADD_FRINED_THROUGH_SEARCH, OnAddFriendThroughSearch);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_ADD_FRIEND_REQUEST, OnAddFriendRequest);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_ADD_FRIEND_FROM_OTHERS_REQUEST, OnAddFriendFromOthersRequest);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_ADD_FRIEND_FROM_FIGHT_RESULT, OnAddFriendFromFightResult);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_OPEN_MAIL, OnOpenMail);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_OPEN_MAIL_PANEL, OnOpenMailPanel);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_OPEN_HELP_PANEL_FROM_LOBBY, OnOpenHelpPanelFromLobby);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_OPEN_ERROR_REPORT_PANEL, OnOpenErrorReportPanel);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_PAY_FROM_LOBBY, OnPayFromLobby);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_PAY_FROM_NOTIFICATION_OF_INSUFFIENT_FUND, OnPayFromNotificationOfInsuffientFund);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_PARACHUTE_LOCATION_SET, OnParachuteLocationSet);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_CONFIRM_ENTER_GUIDE, OnConfirmEnterGuide);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_CANCEL_ENTER_GUIDE, OnCancelEnterGuide);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_CONFIRM_CANCEL_ENTER_GUIDE, OnConfirmCancelEnterGuide);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_CANCEL_AUTO_NAVI_AFTER_PARACHUTING, OnCancelAutoNaviAfterParachuting);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_BIND_SDK_ACCOUNT, OnBindSDKAccount);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_INVITE_FRIEND_TEAMING, OnInviteFriendTeaming);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_RECEIVE_FRIEND_TEAMING_INVITATION, OnReceiveFriendTeamingInvitation);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_ACCEPT_FRIEND_TEAMING_INVITATION, OnAcceptFriendTeamingInvitiation);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_OPEN_CHEST_SHOP, OnOpenChestShop);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_BUY_NORMAL_CHEST, OnBuyNormalChest);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_BUY_ADVANCED_CHEST, OnBuyAdvancedChest);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_BUY_HAT_SHARD, OnBuyHatShard);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_BUY_BAG_SHARD, OnBuyBagShard);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_OPEN_REFINE_HAT_UI, OnOpenRefineHatUI);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_OPEN_REFINE_BAG_UI, OnOpenRefineBagUI);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_REFINE_HAT, OnRefineHat);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_REFINE_BAG, OnRefineBag);

            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_OPEN_HAT_SHOP, OnOpenHatShop);
            Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.EVT_OPEN_BAG_SHOP, OnOpenBagShop);
        }

        /// <summary>
        /// Mirrors Init entry for entry, including the &lt;int&gt; overloads for the two tutorial
        /// events. A handler added to Init but not here would stay subscribed after UnInit.
        /// </summary>
        public override void UnInit()
        {
            base.UnInit();

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_PARACHUTE, OnParachute);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_PARACHUTE_LANDED, OnParachuteLanded);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_RECONNECTED, OnReconnected);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_GAIN_WEAPON, OnPickWeapon);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_GAIN_AMMO, OnPickAmmo);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_GAIN_SCOPE, OnPickScope);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_GAIN_MEDIC, OnPickMedic);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_GAIN_COMPONENT, OnPickComponent);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_GAIN_EQUIPS, OnPickEquipments);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_RELOAD, OnReload);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_EQUIP_SCOPE, OnEquipScope);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_SHOOT_WITH_SCOPE, OnShootWithScope);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_SHOOT_WITH_SCOPE_AND_HIT, OnShootWithScopeAndHit);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_SHOOT, OnShoot);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_SHOOT_HIT, OnShootHit);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_SPRINT, OnSprint);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_USE_MEDIC, OnUseMedic);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_SUCCESSFULLY_USE_MEDIC, OnUseMedicSuccessfully);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_FIGHT_RESULT, OnFightResult);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_P1_START_SHRINKING, OnP1StartShrink);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_P2_START_SHRINKING, OnP2StartShrink);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_P3_START_SHRINKING, OnP3StartShrink);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_P1_END_SHRINKING, OnP1EndShrink);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_P2_END_SHRINKING, OnP2EndShrink);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_P3_END_SHRINKING, OnP3EndShrink);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_GAIN_GRENADE, OnPickGrenade);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_OPEN_SCOPE, OnOpenScope);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_MARK_ON_MAP, OnMarkOnMap);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_THROW_GRENADE, OnThrowGrenade);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_OPEN_BIG_MAP, OnOpenBigMap);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_PARACHUTE_SWOOP, OnParachuteSwoop);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_LOADING_RECONNECT_SUCCESS, OnLoadingReconnectSuccessfully);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_EQUIP_COMPONENT, OnEquipComponent);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_AUTO_NAVI_RECOMMEND_SPOT, OnAutoNaviRecommendSpot);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_AUTO_NAVI_CUSTOM_SPOT, OnAutoNaviCustomSpot);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_CANCEL_NAVI_RECOMMEND_SPOT, OnCancelAutoNaviRecommendSpot);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_CANCEL_NAVI_CUSTOM_SPOT, OnCancelAutoNaviCustomSpot);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_START_LOADING_NEWBIE_GUIDE, OnNewBieGuideBeginLoad);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_END_LOADING_NEWBIE_GUIDE, OnNewBieGuideFinishLoad);

            Gameplay.Utilities.EventManager.instance.RemoveListener<int>(EventID.EVT_TUTORIAL_STEP, OnTutorialStep);
            Gameplay.Utilities.EventManager.instance.RemoveListener<int>(EventID.EVT_TUTORIAL_EXIT_STEP, OnTutorialExitStep);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_OPEN_PICTURE_GUIDE, OnOpenPictureGuide);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_OPEN_SETTING_PANEL, OnOpenSettingPanel);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_OPEN_FRIEND_PANEL, OnOpenFriendPanel);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_OPEN_CAREER_PANEL, OnOpenCareerPanel);
            
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_ADD_FRINED_THROUGH_SEARCH, OnAddFriendThroughSearch);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_ADD_FRIEND_REQUEST, OnAddFriendRequest);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_ADD_FRIEND_FROM_OTHERS_REQUEST, OnAddFriendFromOthersRequest);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_ADD_FRIEND_FROM_FIGHT_RESULT, OnAddFriendFromFightResult);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_OPEN_MAIL, OnOpenMail);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_OPEN_MAIL_PANEL, OnOpenMailPanel);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_OPEN_HELP_PANEL_FROM_LOBBY, OnOpenHelpPanelFromLobby);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_OPEN_ERROR_REPORT_PANEL, OnOpenErrorReportPanel);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_PAY_FROM_LOBBY, OnPayFromLobby);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_PAY_FROM_NOTIFICATION_OF_INSUFFIENT_FUND, OnPayFromNotificationOfInsuffientFund);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_PARACHUTE_LOCATION_SET, OnParachuteLocationSet);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_CONFIRM_ENTER_GUIDE, OnConfirmEnterGuide);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_CANCEL_ENTER_GUIDE, OnCancelEnterGuide);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_CONFIRM_CANCEL_ENTER_GUIDE, OnConfirmCancelEnterGuide);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_CANCEL_AUTO_NAVI_AFTER_PARACHUTING, OnCancelAutoNaviAfterParachuting);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_BIND_SDK_ACCOUNT, OnBindSDKAccount);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_INVITE_FRIEND_TEAMING, OnInviteFriendTeaming);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_RECEIVE_FRIEND_TEAMING_INVITATION, OnReceiveFriendTeamingInvitation);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_ACCEPT_FRIEND_TEAMING_INVITATION, OnAcceptFriendTeamingInvitiation);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_OPEN_CHEST_SHOP, OnOpenChestShop);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_BUY_NORMAL_CHEST, OnBuyNormalChest);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_BUY_ADVANCED_CHEST, OnBuyAdvancedChest);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_BUY_HAT_SHARD, OnBuyHatShard);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_BUY_BAG_SHARD, OnBuyBagShard);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_OPEN_REFINE_HAT_UI, OnOpenRefineHatUI);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_OPEN_REFINE_BAG_UI, OnOpenRefineBagUI);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_REFINE_HAT, OnRefineHat);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_REFINE_BAG, OnRefineBag);

            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_OPEN_HAT_SHOP, OnOpenHatShop);
            Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.EVT_OPEN_BAG_SHOP, OnOpenBagShop);
        }

        /// <summary>
        /// One-shot pattern shared by most gameplay handlers below. The flag is set before sending,
        /// and SendClientLogInternal then saves the mask, so the record goes out at most once per
        /// fight and a rejoin of the same fight does not resend it. If the battle gate is closed,
        /// SendClientLog drops the record while the flag stays set.
        /// </summary>
        void OnEquipScope()
        {
            if (this.equipedScope == false)
            {
                this.equipedScope = true;
                this.SendClientLog(ClientLogType.FirstTimeEquipScope);
            }

            return;
        }

        void OnPickWeapon()
        {
            if (this.pickedWeapon == false)
            {
                this.pickedWeapon = true;
                this.SendClientLog(ClientLogType.FirstTimePickupGuns);
            }
            return;
        }

        void OnPickAmmo()
        {
            if (this.pickedAmmo == false)
            {
                this.pickedAmmo = true;
                this.SendClientLog(ClientLogType.FirstTimePickupAmmo);
            }
            return;
        }

        void OnPickScope()
        {
            if (this.pickedScope == false)
            {
                this.pickedScope = true;
                this.SendClientLog(ClientLogType.FirstTimePickupScope);
            }
            return;
        }

        void OnPickMedic()
        {
            if (this.pickedMedics == false)
            {
                this.pickedMedics = true;
                this.SendClientLog(ClientLogType.FirstTimePickupMedic);
            }
            return;
        }

        void OnReload()
        {
            if (this.reload == false)
            {
                this.reload = true;
                this.SendClientLog(ClientLogType.FirstTimeReload);
            }
            return;
        }

        void OnPickComponent()
        {
            if (this.pickedComponent == false)
            {
                this.pickedComponent = true;
                this.SendClientLog(ClientLogType.FirstTimePickupComponent);
            }
            return;
        }

        void OnPickEquipments()
        {
            if (this.pickedEquips == false)
            {
                this.pickedEquips = true;
                this.SendClientLog(ClientLogType.FirstTimePickupEquipments);
            }
            return;
        }

        void OnShootWithScope()
        {
            if (this.hasShootWithScope == false)
            {
                this.hasShootWithScope = true;
                this.SendClientLog(ClientLogType.ShootWithScope);
            }
            return;
        }

        void OnShootWithScopeAndHit()
        {
            if (this.hasShootWithScopeHit == false)
            {
                this.hasShootWithScopeHit = true;
                this.SendClientLog(ClientLogType.ShootHitWithScope);
            }
            return;
        }

        void OnShoot()
        {
            if (this.hasShoot == false)
            {
                this.hasShoot = true;
                this.SendClientLog(ClientLogType.ShootRaw);
            }
            return;
        }

        void OnShootHit()
        {
            if (this.hasShootHit == false)
            {
                this.hasShootHit = true;
                this.SendClientLog(ClientLogType.ShootHit);
            }
            return;
        }

        void OnSprint()
        {
            if (this.hasSprint == false)
            {
                this.hasSprint = true;
                this.SendClientLog(ClientLogType.Sprint);
            }
            return;
        }

        /// <summary>
        /// Unflagged, so a record is sent on every medic use while the battle lasts. The success
        /// handler below sends only on the first success.
        /// </summary>
        void OnUseMedic()
        {
            this.SendClientLog(ClientLogType.UseMedic);
            return;
        }

        void OnUseMedicSuccessfully()
        {
            if (this.hasSuccessfullyUseMedic == false)
            {
                this.hasSuccessfullyUseMedic = true;
                this.SendClientLog(ClientLogType.UseMedicSuccessfully);
            }
            return;
        }

        /// <summary>
        /// From here, lobby-side handlers call SendClientLogInternal directly with lobbySent true.
        /// They therefore skip the battle gate, always go through the lobby client and send on
        /// every occurrence.
        /// </summary>
        void OnFightResult()
        {
            this.SendClientLogInternal((int)ClientLogType.SettlementData, true);
        }

        void OnOpenPictureGuide()
        {
            this.SendClientLogInternal((int)ClientLogType.EnterGuidePollutionPage, true);
        }

        void OnOpenSettingPanel()
        {
            this.SendClientLogInternal((int)ClientLogType.EnterSystemSettingPage, true);
        }

        void OnOpenFriendPanel()
        {
            this.SendClientLogInternal((int)ClientLogType.EnterFriendPage, true);
        }

        void OnOpenCareerPanel()
        {
            this.SendClientLogInternal((int)ClientLogType.EnterCareerPage, true);
        }

        void OnAddFriendThroughSearch()
        {
            this.SendClientLogInternal((int)ClientLogType.AddFriendThroughSearch, true);
        }

        void OnAddFriendRequest()
        {
            this.SendClientLogInternal((int)ClientLogType.AddFriend, true);
        }

        void OnAddFriendFromOthersRequest()
        {
            this.SendClientLogInternal((int)ClientLogType.AddFriendFromViewing, true);
        }

        void OnAddFriendFromFightResult()
        {
            this.SendClientLogInternal((int)ClientLogType.AddFriendFormSettlement, true);
        }

        void OnOpenMail()
        {
            this.SendClientLogInternal((int)ClientLogType.OpenMail, true);
        }

        void OnOpenMailPanel()
        {
            this.SendClientLogInternal((int)ClientLogType.EnterMailPage, true);
        }

        void OnOpenHelpPanelFromLobby()
        {
            this.SendClientLogInternal((int)ClientLogType.EnterHelpPage, true);
        }

        void OnOpenErrorReportPanel()
        {
            this.SendClientLogInternal((int)ClientLogType.EnterErrorReportPage, true);
        }

        void OnPayFromLobby()
        {
            this.SendClientLogInternal((int)ClientLogType.EnterRechargePage, true);
        }

        void OnPayFromNotificationOfInsuffientFund()
        {
            this.SendClientLogInternal((int)ClientLogType.EnterRechargePageWithoutEnoughCurrency, true);
        }

        /// <summary>
        /// The two mall-tab handlers send on every tab click, with no flag and no battle gate.
        /// </summary>
        void OnOpenHatShop()
        {
            this.SendClientLogInternal((int)ClientLogType.ClickHatMallTab, true);
        }

        void OnOpenBagShop()
        {
            this.SendClientLogInternal((int)ClientLogType.ClickBackpackMallTab, true);
        }

        /// <summary>
        /// The flag lives in arrFlags1, so it is restored from the "StatistCache1" mask rather than
        /// the main one.
        /// </summary>
        void OnParachuteLocationSet()
        {
            if (this.hasAutoParachuteLocationSet == false)
            {
                this.hasAutoParachuteLocationSet = true;
                this.SendClientLog(ClientLogType.ParachuteLocationSet);
            }
            return;
        }

        /// <summary>
        /// Records how the host left the plane, stores the jump point for OnParachuteLanded and,
        /// for a voluntary jump, sends a timing bucket. Nothing is recorded until Update has
        /// resolved m_host. The handler is unflagged, so each parachute event while the battle
        /// lasts is logged.
        /// </summary>
        void OnParachute()
        {
            if (this.m_host == null)
            {
                return;
            }

            if (this.hasPushedParachuteButton == true)
            {
                this.SendClientLog(ClientLogType.Parachute);
            }
            else
            {
                this.SendClientLog(ClientLogType.ForceParachuting);
            }

            // Persisted as text so that a rejoin of the same fight can restore it in LoadSettings.
            // Update's PlayerPrefs.Save writes it to disk.
            this.m_parachutePos = this.m_host.playerController.footPosition;
            PlayerPrefs.SetString("StatistCache_parachutePoint",
                string.Format("{0}:{1}:{2}", this.m_parachutePos.x, this.m_parachutePos.y, this.m_parachutePos.z));

            // Buckets are upper-inclusive and checked in ascending order, so each jump lands in
            // the first bound it meets. For example, 25 s sends the 30-second record and exactly
            // 10 s sends the 10-second one. Anything over 65 s sends no timing record.
            if (this.hasPushedParachuteButton == true)
            {
                float s = this.elapsedTimeInSecs;

                if (s <= 10.0f)
                {
                    this.SendClientLog(ClientLogType.ParachutingWithin10Secs);
                }
                else if (s <= 20.0f)
                {
                    this.SendClientLog(ClientLogType.ParachutingWithin20Secs);
                }
                else if (s <= 30.0f)
                {
                    this.SendClientLog(ClientLogType.ParachutingWithin30Secs);
                }
                else if (s <= 40.0f)
                {
                    this.SendClientLog(ClientLogType.ParachutingWithin40Secs);
                }
                else if (s <= 50.0f)
                {
                    this.SendClientLog(ClientLogType.ParachutingWithin50Secs);
                }
                else if (s <= 65.0f)
                {
                    this.SendClientLog(ClientLogType.ParachutingWithin65Secs);
                }
            }
            return;
        }

        /// <summary>
        /// Stores the landing point for Update's movement check, then sends a landing record and a
        /// horizontal-drift bucket. It returns without recording anything while m_host is null.
        /// </summary>
        void OnParachuteLanded()
        {
            if (this.m_host == null)
            {
                return;
            }
            var footPos = this.m_host.playerController.footPosition;
            this.m_landedPoint = footPos;
            PlayerPrefs.SetString("StatistCache_landedPoint",
                string.Format("{0}:{1}:{2}", this.m_landedPoint.x, this.m_landedPoint.y, this.m_landedPoint.z));
            // Copying the jump height onto the landing point removes the vertical drop, so the
            // distance is horizontal only. Example: a jump at (0, 500, 0) and a landing at (60, 2,
            // 80) become (60, 500, 80), distance 100, which falls in the 100-metre bucket. Beyond
            // 750 no bucket record is sent.
            footPos.y = this.m_parachutePos.y;
            this.SendClientLog(ClientLogType.ParachutingLanded);

            float dist = Vector3.Distance(footPos, this.m_parachutePos);
            if (dist <= 100.0f)
            {
                this.SendClientLog(ClientLogType.ParachutingWithinDist100Meters);
            }
            else if (dist <= 300.0f)
            {
                this.SendClientLog(ClientLogType.ParachutingWithinDist300Meters);
            }
            else if (dist <= 500.0f)
            {
                this.SendClientLog(ClientLogType.ParachutingWithinDist500Meters);
            }
            else if (dist <= 750.0f)
            {
                this.SendClientLog(ClientLogType.ParachutingWithinDist750Meters);
            }
            return;
        }

        /// <summary>
        /// Rejoin and shop or crafting events from here are lobby-routed records sent on every
        /// occurrence, outside the battle gate.
        /// </summary>
        void OnReconnected()
        {
            this.SendClientLogInternal((int)ClientLogType.ReconnectSuccess, true);
        }

        void OnOpenChestShop()
        {
            this.SendClientLogInternal((int)ClientLogType.ClickToolTab, true);
        }

        void OnBuyNormalChest()
        {
            this.SendClientLogInternal((int)ClientLogType.ClickNormalGiftWithdrawMoneyBtn, true);
        }

        void OnBuyAdvancedChest()
        {
            this.SendClientLogInternal((int)ClientLogType.ClickAdvancedGiftWithdrawMoneyBtn, true);
        }

        void OnBuyHatShard()
        {
            this.SendClientLogInternal((int)ClientLogType.ClickMadeHatPieceBtn, true);
        }

        void OnBuyBagShard()
        {
            this.SendClientLogInternal((int)ClientLogType.ClickMadeBagpackPieceBtn, true);
        }

        void OnOpenRefineHatUI()
        {
            this.SendClientLogInternal((int)ClientLogType.EnterHatMakePage, true);
        }

        void OnOpenRefineBagUI()
        {
            this.SendClientLogInternal((int)ClientLogType.EnterBagpackMakePage, true);
        }

        void OnRefineHat()
        {
            this.SendClientLogInternal((int)ClientLogType.ClickHatMakeBtn, true);
        }

        void OnRefineBag()
        {
            this.SendClientLogInternal((int)ClientLogType.ClickBagpackMakeBtn, true);
        }

        /// <summary>
        /// Each of the six shrink events has its own flag. Every phase's start and end is recorded
        /// once per fight, whatever order the events arrive in.
        /// </summary>
        void OnP1StartShrink()
        {
            if (this.P1StartShrink == false)
            {
                this.P1StartShrink = true;
                this.SendClientLog(ClientLogType.SafeZone1StartShrinking);
            }
            return;
        }

        void OnP2StartShrink()
        {
            if (this.P2StartShrink == false)
            {
                this.P2StartShrink = true;
                this.SendClientLog(ClientLogType.SafeZone2StartShrinking);
            }
            return;
        }

        void OnP3StartShrink()
        {
            if (this.P3StartShrink == false)
            {
                this.P3StartShrink = true;
                this.SendClientLog(ClientLogType.SafeZone3StartShrinking);
            }
            return;
        }

        void OnP1EndShrink()
        {
            if (this.P1EndShrink == false)
            {
                this.P1EndShrink = true;
                this.SendClientLog(ClientLogType.SafeZone1EndShrinking);
            }
            return;
        }

        void OnP2EndShrink()
        {
            if (this.P2EndShrink == false)
            {
                this.P2EndShrink = true;
                this.SendClientLog(ClientLogType.SafeZone2EndShrinking);
            }
            return;
        }

        void OnP3EndShrink()
        {
            if (this.P3EndShrink == false)
            {
                this.P3EndShrink = true;
                this.SendClientLog(ClientLogType.SafeZone3EndShrinking);
            }
            return;
        }

        /// <summary>
        /// Flag at index 18. Only the first grenade pickup of the fight is recorded; throws are
        /// logged separately on each occurrence by OnThrowGrenade.
        /// </summary>
        void OnPickGrenade()
        {
            if (this.pickGrenade == false)
            {
                this.pickGrenade = true;
                this.SendClientLog(ClientLogType.FirstTimePickupGrenade);
            }
            return;
        }

        /// <summary>
        /// Unflagged, like OnThrowGrenade, so every occurrence during the battle sends a record.
        /// </summary>
        void OnOpenScope()
        {
            this.SendClientLog(ClientLogType.OpenScope);
            return;
        }

        void OnThrowGrenade()
        {
            this.SendClientLog(ClientLogType.ThrowGrenade);
            return;
        }

        /// <summary>
        /// Uses a public flag, so whatever sets hasOpenBigMap to true beforehand also suppresses
        /// this record for the fight.
        /// </summary>
        void OnOpenBigMap()
        {
            if (this.hasOpenBigMap == false)
            {
                this.hasOpenBigMap = true;
                this.SendClientLog(ClientLogType.OpenBigMap);
            }
            return;
        }

        void OnParachuteSwoop()
        {
            if (this.hasParachuteSwoop == false)
            {
                this.hasParachuteSwoop = true;
                this.SendClientLog(ClientLogType.ParachuteSwoop);
            }
            return;
        }

        /// <summary>
        /// Unflagged, but it goes through the battle gate, so it is recorded only while
        /// m_battleLasted is true.
        /// </summary>
        void OnLoadingReconnectSuccessfully()
        {
            this.SendClientLog(ClientLogType.LoadingReconnectSuccess);
            return;
        }

        /// <summary>
        /// The first map mark of the fight is recorded, and later marks are ignored until a new
        /// fight id clears the flag.
        /// </summary>
        void OnMarkOnMap()
        {
            if (this.hasMarkOnMap == false)
            {
                this.hasMarkOnMap = true;
                this.SendClientLog(ClientLogType.MarkOnMap);
            }
            return;
        }

        void OnEquipComponent()
        {
            if (this.hasEquipComponent == false)
            {
                this.hasEquipComponent = true;
                this.SendClientLog(ClientLogType.FirstTimeEquipComponent);
            }
            return;
        }

        /// <summary>
        /// Recommended and custom navigation, and their two cancellations, each have a separate
        /// flag. All four records can therefore appear once each in the same fight.
        /// </summary>
        void OnAutoNaviRecommendSpot()
        {
            if (this.hasAutoNaviRecommendSpot == false)
            {
                this.hasAutoNaviRecommendSpot = true;
                this.SendClientLog(ClientLogType.AutoNaviRecommendSpot);
            }
            return;
        }

        void OnAutoNaviCustomSpot()
        {
            if (this.hasAutoNaviCustomSpot == false)
            {
                this.hasAutoNaviCustomSpot = true;
                this.SendClientLog(ClientLogType.AutoNaviCustomSpot);
            }
            return;
        }

        /// <summary>
        /// The record type is an offset plus the step index rather than a ClientLogType member;
        /// step 3 sends 1103. It is sent on every step, outside the battle gate.
        /// </summary>
        void OnTutorialStep(int index)
        {
            this.SendClientLogInternal(1100 + index, true);
            return;
        }

        /// <summary>
        /// Same scheme with a different offset, so an exit at step 3 sends 1203.
        /// </summary>
        void OnTutorialExitStep(int index)
        {
            this.SendClientLogInternal(1200 + index, true);
            return;
        }

        void OnCancelAutoNaviRecommendSpot()
        {
            if (this.hasCanceledAutoNaviRecommendSpot == false)
            {
                this.hasCanceledAutoNaviRecommendSpot = true;
                this.SendClientLog(ClientLogType.AutoNaviRecommendCanceled);
            }
            return;
        }

        void OnCancelAutoNaviCustomSpot()
        {
            if (this.hasCanceledAutoNaviCustomSpot == false)
            {
                this.hasCanceledAutoNaviCustomSpot = true;
                this.SendClientLog(ClientLogType.AutoNaviCustomCanceled);
            }
            return;
        }

        void OnNewBieGuideBeginLoad()
        {
            this.SendClientLogInternal((int)ClientLogType.NewbieGuideTeachingStart, true);
            return;
        }

        void OnNewBieGuideFinishLoad()
        {
            this.SendClientLogInternal((int)ClientLogType.NewbieGuideTeachingEnd, true);
            return;
        }

        /// <summary>
        /// The three guide-entry handlers record confirm, cancel and confirmed-cancel separately,
        /// each on every occurrence.
        /// </summary>
        void OnConfirmEnterGuide()
        {
            this.SendClientLogInternal((int)ClientLogType.EnterGuideMapConfirm, true);
            return;
        }

        void OnCancelEnterGuide()
        {
            this.SendClientLogInternal((int)ClientLogType.EnterGuideMapCancel, true);
            return;
        }

        void OnConfirmCancelEnterGuide()
        {
            this.SendClientLogInternal((int)ClientLogType.EnterGuideMapCancelForSure, true);
            return;
        }

        /// <summary>
        /// The flag sits in arrFlags1 beside the parachute-location flag and is restored with it on
        /// a rejoin.
        /// </summary>
        void OnCancelAutoNaviAfterParachuting()
        {
            if (this.hasCancelNaviAfterParachuting == false)
            {
                this.hasCancelNaviAfterParachuting = true;
                this.SendClientLog(ClientLogType.CancelAutoNaviAfterParachuting);
            }
            return;
        }

        /// <summary>
        /// Sent on every bind event through the lobby client, whether or not a battle lasts.
        /// </summary>
        void OnBindSDKAccount()
        {
            this.SendClientLogInternal((int)ClientLogType.UpgradePlayerAccount, true);
            return;
        }

        void OnInviteFriendTeaming()
        {
            this.SendClientLogInternal((int)ClientLogType.TiX, true);
            return;
        }

        void OnReceiveFriendTeamingInvitation()
        {
            this.SendClientLogInternal((int)ClientLogType.JieTiX, true);
            return;
        }

        void OnAcceptFriendTeamingInvitiation()
        {
            this.SendClientLogInternal((int)ClientLogType.JiaoKH, true);
            return;
        }

        /// <summary>
        /// Entry point for in-battle records, which are never sent outside a battle. While the
        /// async connection is up, the record goes there. When it reports not connected, the record
        /// is rerouted to the lobby client instead.
        /// </summary>
        void SendClientLog(ClientLogType logT)
        {
            if (this.m_battleLasted == true)
            {
                bool lobbySent = false;
                if (CtiAsyncClient.instance.IsConnected() == false)
                {
                    lobbySent = true;
                }
                this.SendClientLogInternal((int)logT, lobbySent);
            }
            return;
        }

        /// <summary>
        /// Builds a record packet for the given type and sends it over one of two clients. With
        /// lobbySent false, the async client gets the packet as built. With true, the packet's
        /// message id is overwritten with 8028 before it goes to the lobby client. Every send ends
        /// with SaveSettings, which is how flag changes reach PlayerPrefs.
        /// </summary>
        void SendClientLogInternal(int logT, bool lobbySent = false)
        {
            var packet = CtiCommoncmd.BuildRecordPacket(logT);
            if (lobbySent == false)
            {
                CtiAsyncClient.instance.Send(packet);
            }
            else
            {
                packet.msgID = 8028;
                CtiLobbyClient.instance.Send(packet);
            }
            this.SaveSettings();
            return;
        }

        /// <summary>
        /// Starts or resumes statistics for a fight, with the persisted fight id deciding the path.
        /// A different id means a new fight: the host is dropped, the id is stored, both point
        /// strings are blanked and LoadSettings(false) clears everything. The same id means a
        /// rejoin, so LoadSettings(true) restores flags and points. Calling it twice with one id
        /// restores the saved state on the second call.
        /// </summary>
        public void BeginFight(string fightUUid)
        {
            this.m_fightUUid = PlayerPrefs.GetString("StatistCache_FightUid", string.Empty);

            if (fightUUid != this.m_fightUUid)
            {
                this.m_fightUUid = fightUUid;
                this.m_host = null;
                PlayerPrefs.SetString("StatistCache_FightUid", fightUUid);
                PlayerPrefs.SetString("StatistCache_parachutePoint", string.Empty);
                PlayerPrefs.SetString("StatistCache_landedPoint", string.Empty);
                this.LoadSettings(false);
            }
            else
            {
                this.LoadSettings(true);
            }

            // A second BeginFight while a battle already lasts leaves the timer running. A repeat
            // call neither resets elapsed time nor restarts the timer.
            if (this.m_battleLasted == false)
            {
                this.m_battleTimer.Reset();
                this.m_battleTimer.Start();
                this.m_battleLasted = true;
            }
            return;
        }

        /// <summary>
        /// Closes a running battle by sending the exit reason and a total-time bucket, then
        /// stopping the timer and shutting the gate. It does nothing when no battle lasts, so
        /// repeated calls record only once. All of its records go directly to the lobby client.
        /// </summary>
        public void EndFight(EEndFightReason reason)
        {
            if (this.m_battleLasted == true)
            {
                if (reason == EEndFightReason.E_REASON_CANCEL_RECONNECT)
                {
                    this.SendClientLogInternal((int)ClientLogType.ReconnectCancel, true);
                }
                else if (reason == EEndFightReason.E_REASON_LEAVE_FIGHT)
                {
                    this.SendClientLogInternal((int)ClientLogType.ReconnectLeaveFight, true);
                }
                else if (reason == EEndFightReason.E_REASON_RETURN_TO_LOBBY)
                {
                    this.SendClientLogInternal((int)ClientLogType.BackToLobby, true);
                }

                // Buckets are upper-inclusive. For example, 300 s sends TotalTime540 and exactly
                // 120 s sends TotalTime120, while a battle longer than 650 s sends no time record.
                float o = this.elapsedTimeInSecs;
                if (o <= 120.0f)
                {
                    this.SendClientLogInternal((int)ClientLogType.TotalTime120, true);
                }
                else if (o > 120.0f && o <= 285.0f)
                {
                    this.SendClientLogInternal((int)ClientLogType.TotalTime285, true);
                }
                else if (o > 285.0f && o <= 540.0f)
                {
                    this.SendClientLogInternal((int)ClientLogType.TotalTime540, true);
                }
                else if (o > 540.0f && o <= 650.0f)
                {
                    this.SendClientLogInternal((int)ClientLogType.TotalTime650, true);
                }

                // Clearing m_host makes Update look the host up again in the next battle. Flags
                // and points stay in memory until the next BeginFight decides whether to keep
                // them.
                this.m_battleTimer.Stop();
                this.m_host = null;
                this.m_battleLasted = false;
            }
            return;
        }

        public bool IsBattleLasted
        {
            get
            {
                return this.m_battleLasted;
            }
        }

        /// <summary>
        /// Write-only. It keeps a copy of the value and hands it to the battle timer as baseTicks.
        /// </summary>
        public int battleElapsedTime
        {
            set
            {
                this.m_battleElapsedTime = value;
                this.m_battleTimer.baseTicks = value;
            }
        }

        /// <summary>
        /// Scales the timer's reading by 0.001, treating it as milliseconds; a reading of 25000
        /// gives 25 seconds.
        /// </summary>
        float elapsedTimeInSecs
        {
            get
            {
                return this.m_battleTimer.ElapsedTime() * 0.001f;
            }
        }

        /// <summary>
        /// Does its work only while a battle lasts. It resolves the host lazily. Once the host is
        /// in game and not parachuting, it measures the horizontal distance from the landing point
        /// and sends the first-movement and 100-metre records once each. It ends by flushing
        /// PlayerPrefs.
        /// </summary>
        public void Update()
        {
            if (this.m_battleLasted == true)
            {
                if (this.m_host == null)
                {
                    // The host may not exist yet when BeginFight runs, so the lookup is retried
                    // each frame until it returns an entity. Both parachute handlers start
                    // recording once it is set.
                    this.m_host = CtiPlayerManager.instance.HostPlayer.playerEntity;
                }

                if (this.m_host != null)
                {
                    if (this.m_host.gameState == EPlayerGameState.E_PLAYER_GS_IN_GAME)
                    {
                        if (this.m_host.playerState != EPlayerState.E_PLAYER_ST_PARACHUTING)
                        {
                            // Once both movement flags are set, the distance check is skipped for
                            // the rest of the fight.
                            if ((this.hasMovement == false) || (this.hasMovementMoreThan100Meters == false))
                            {
                                var pos = this.m_host.playerController.footPosition;
                                // Flattening to the landing height makes the distance horizontal.
                                // Example: landed at (0, 5, 0) and now at (0, 40, 120), the y
                                // becomes 5 and the distance is 120. Both the movement record
                                // (more than 1 m) and the 100-metre record (120 ≥ 100) are then
                                // sent in the same frame.
                                pos.y = this.m_landedPoint.y;
                                float dist = Vector3.Distance(pos, this.m_landedPoint);
                                // Moves of 1 metre or less count as no movement. The 100-metre
                                // check only runs once this threshold is passed.
                                if (dist > 1.0f)
                                {
                                    if (this.hasMovement == false)
                                    {
                                        this.hasMovement = true;
                                        this.SendClientLog(ClientLogType.FirstTimeMovementBehavior);
                                    }

                                    if ((dist >= 100.0f) && (this.hasMovementMoreThan100Meters == false))
                                    {
                                        this.hasMovementMoreThan100Meters = true;
                                        this.SendClientLog(ClientLogType.MovementMoreThan100Meters);
                                    }
                                }
                            }
                        }
                    }
                }

                // PlayerPrefs setters change only Unity's in-memory store until it is saved. This
                // flushes the masks and point strings every frame while the battle lasts, so a
                // later rejoin reads what was written up to the last flush.
                PlayerPrefs.Save();
            }
            return;
        }
    }
}
