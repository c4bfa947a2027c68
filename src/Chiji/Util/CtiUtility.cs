/*
 * Shared client helpers whose only state is static fields. Tuning values start at built-in
 * defaults, and PrepareStaticData replaces the plane and parachute ones from the fight scene
 * config. Host-player helpers read Singleton<CtiPlayerManager>.instance.HostPlayer, and the
 * GetHost* lookups first pass IsHostPlayerValid, which needs the handle, its entity and that
 * entity's parts to be non-null. Other helpers quantize inputs and directions, order a linked list
 * through a caller's comparison, keep the SDK login in PlayerPrefs, and turn proxy-model data into
 * game stage, fight mode and vehicle driver.
 */
namespace Chiji.Util
{
    using Chiji.cache.proxy_model;
    using Chiji.Game;
    using static Chiji.Game.CtiGameplayFramework;
    using Chiji.Game.Data;
    using Chiji.Game.Entity;
    using Chiji.Game.Player;
    using com.ootii.Actors;
    using EVP;
    using io.dranonix.chiji.fbs;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public static partial class CtiUtility
    {
        /// <summary>
        /// These defaults hold until PrepareStaticData runs; it overwrites c_plane_travel_time,
        /// every c_parachute_* field and c_force_parachute_dist, and leaves the prediction, ping,
        /// jump and swim values as set here.
        /// </summary>
        public static CtiCryptValue kGravityAccelerator = 9.81f;
        private static string s_baseLogPath = string.Empty;
        public static CtiCryptValue c_max_prediction = 400;
        public static CtiCryptValue c_client_prediction = 60;
        public static CtiCryptValue c_frame_drop_threshold = 30;
        public static CtiCryptValue c_max_ping_limitation = 0x3e8;
        public static CtiCryptValue c_max_prediction_dist = 2f;
        public static float c_parachute_forward_lean_angle = 30f;
        public static float c_parachute_rotate_lean_angle = 30f;
        public static CtiCryptValue c_parachute_high_zone_height = 200f;
        public static CtiCryptValue c_parachute_high_zone_forwardMaxVel = 30f;
        public static CtiCryptValue c_parachute_high_zone_forwardMinVel = 10f;
        public static CtiCryptValue c_parachute_low_zone_forwardMaxVel = 20f;
        public static CtiCryptValue c_parachute_low_zone_forwardMinVel = 10f;
        public static CtiCryptValue c_parachute_para_moveVel = 10f;
        public static CtiCryptValue c_parachute_high_zone_fallMaxVel = 20f;
        public static CtiCryptValue c_parachute_high_zone_fallMinVel = 15f;
        public static CtiCryptValue c_parachute_low_zone_fallMaxVel = 15f;
        public static CtiCryptValue c_parachute_low_zone_fallMinVel = 10f;
        public static CtiCryptValue c_parachute_forward_vel_add_upshift = 5f;
        public static CtiCryptValue c_parachute_forward_vel_add_downshift = 5f;
        public static CtiCryptValue c_parachute_fall_vel_add_upshift = 5f;
        public static CtiCryptValue c_parachute_fall_vel_add_downshift = 5f;
        public static CtiCryptValue c_parachute_vel_change_duration = 1f;
        public static CtiCryptValue c_parachute_boundary_angle = 45f;
        public static CtiCryptValue c_parachute_angular_vel = 8f;
        public static CtiCryptValue c_parachute_swoop_forward_vel_add = 5f;
        public static CtiCryptValue c_parachute_swoop_fall_vel_add = 5f;
        public static CtiCryptValue c_parachute_swoop_high_zone_forward_max_vel = 60f;
        public static CtiCryptValue c_parachute_swoop_high_zone_fall_max_vel = 20f;
        public static CtiCryptValue c_parachute_swoop_low_zone_forward_max_vel = 25f;
        public static CtiCryptValue c_parachute_swoop_low_zone_fall_max_vel = 11f;
        public static CtiCryptValue c_force_parachute_dist = 200f;
        public static CtiCryptValue c_soft_disconnect_ahead_frames = 0x3e8;
        public static CtiCryptValue c_interpo_time = 0f;
        public static CtiCryptValue c_anti_jump_impluse = -50f;
        public static CtiCryptValue c_jump_impluse = 4.5f;
        public static CtiCryptValue c_sprint_jump_impluse = 5.5f;
        public static CtiCryptValue c_plane_travel_time = 30f;
        public static CtiCryptValue c_swim_forward_vel = 4f;
        public static CtiCryptValue c_swim_backward_vel = 2f;
        public static CtiCryptValue c_swim_horizontal_vel = 3.5f;
        public static int c_environment_layer_filiter = 1;
        public static bool c_advanced_login = true;
        /// <summary>
        /// CheckDesiredPositionGrovable rejects a pose whose probe point lies below this height,
        /// whatever the collision result.
        /// </summary>
        public static CtiCryptValue c_swim_height = 26.6f;
        public static bool s_is_reconnect_to_battle = false;
        public static CtiCryptValue s_cur_fight_scene_uid = 0;
        public static compressed_64bit_postion c_pos_compressor = new compressed_64bit_postion();
        public static compressed_32bit_delta_postion c_dpos_compressor = new compressed_32bit_delta_postion();
        public static compressed_linear_velocity c_linear_vel_compressor = new compressed_linear_velocity();
        public static compressed_normlize_vector c_normalize_vec_compressor = new compressed_normlize_vector();
        public static compressed_quaternion c_quat_compressor = new compressed_quaternion();
        public const float kRoughEpsilon = 1f;
        public const float kEpsilon = 0.001f;
        /// <summary>
        /// Equals kEpsilon squared (0.001 * 0.001), the matching threshold when a squared magnitude
        /// is compared instead of a length.
        /// </summary>
        public const float kSqrEpsilon = 1E-06f;
        public const long kBaseTick = 621355968000000000L;
        private static string s_lastDateTime;

        /// <summary>
        /// Copies plane travel time and the parachute values from StaticDataManager's fight scene
        /// config into the static fields. The config must be loaded first, and code that reads the
        /// fields before this runs sees the defaults.
        /// </summary>
        public static void PrepareStaticData()
        {
            FightConfig fightSceneConfig = Singleton<StaticDataManager>.instance.GetFightSceneConfig();
            ParachuteConf conf2 = fightSceneConfig.ParachutingArgs.Value;
            PlayerInitialData data2 = fightSceneConfig.PlayerInitData.Value;
            c_plane_travel_time = (float) fightSceneConfig.PlaneTravelTime;
            c_parachute_high_zone_height = conf2.CParachutingHighZoneHeight;
            c_parachute_high_zone_forwardMaxVel = conf2.CParachutingHighZoneForwardMaxVel;
            c_parachute_high_zone_forwardMinVel = conf2.CParachutingHighZoneForwardMinVel;
            c_parachute_low_zone_forwardMaxVel = conf2.CParachutingLowZoneFallMaxVel;
            c_parachute_low_zone_forwardMinVel = conf2.CParachutingLowZoneForwardMinVel;
            c_parachute_para_moveVel = conf2.CParachutingHorizontalVel;
            c_parachute_high_zone_fallMaxVel = conf2.CParachutingHighZoneFallMaxVel;
            c_parachute_high_zone_fallMinVel = conf2.CParachutingHighZoneFallMinVel;
            c_parachute_low_zone_fallMaxVel = conf2.CParachutingLowZoneFallMaxVel;
            c_parachute_low_zone_fallMinVel = conf2.CParachutingLowZoneFallMinVel;
            c_parachute_vel_change_duration = conf2.CParachutingVelChangeDuration;
            c_parachute_forward_lean_angle = conf2.CParachutingLeanForwardAngle;
            c_parachute_rotate_lean_angle = conf2.CParachutingLeanRightAngle;
            c_parachute_boundary_angle = conf2.CParachutingBoundaryAngle;
            c_parachute_angular_vel = conf2.CParachutingAngularVel;
            c_parachute_forward_vel_add_upshift = conf2.CParachutingForwardVelAddUpshift;
            c_parachute_forward_vel_add_downshift = conf2.CParachutingForwardVelAddDownshift;
            c_parachute_fall_vel_add_upshift = conf2.CParachutingFallVelAddUpshift;
            c_parachute_fall_vel_add_downshift = conf2.CParachutingFallVelAddDownshift;
            c_parachute_swoop_forward_vel_add = conf2.CParachutingSwoopForwardVelAdd;
            c_parachute_swoop_fall_vel_add = conf2.CParachutingSwoopFallVelAdd;
            c_parachute_swoop_high_zone_forward_max_vel = conf2.CParachutingSwoopHighZoneForwardMaxVel;
            c_parachute_swoop_high_zone_fall_max_vel = conf2.CParachutingSwoopHighZoneFallMaxVel;
            c_parachute_swoop_low_zone_forward_max_vel = conf2.CParachutingSwoopLowZoneForwardMaxVel;
            c_parachute_swoop_low_zone_fall_max_vel = conf2.CParachutingSwoopLowZoneFallMaxVel;
            c_force_parachute_dist = conf2.CForceParachuteDist;
        }

        /// <summary>
        /// Built on first read and cached: backslashes in Application.persistentDataPath become
        /// forward slashes and /Logs is appended, so C:\data gives C:/data/Logs. Only the string is
        /// built; no directory is created.
        /// </summary>
        public static string baseLogPath
        {
            get
            {
                if (string.IsNullOrEmpty(s_baseLogPath))
                {
                    s_baseLogPath = Application.persistentDataPath;
                    s_baseLogPath = s_baseLogPath.Replace(@"\", "/") + "/Logs";
                }
                return s_baseLogPath;
            }
        }

        /// <summary>
        /// The first read calls GenerateDateTime; later reads return that same string until
        /// GenerateDateTime is called again.
        /// </summary>
        public static string lastDateTime
        {
            get
            {
                if (string.IsNullOrEmpty(s_lastDateTime))
                {
                    GenerateDateTime();
                }
                return s_lastDateTime;
            }
        }

        /// <summary>
        /// Takes a SharedBuffer from the pool and, if its array is shorter than size, replaces it
        /// with a new array of Utility.NextPowerOfTwo(size) bytes, dropping the old contents. The
        /// array can be longer than size, so callers should track the bytes they use rather than
        /// rely on buffer.Length.
        /// </summary>
        public static SharedBuffer FetchSharedBuffer(int size)
        {
            SharedBuffer buffer = Singleton<SmartReferencePool>.instance.Fetch<SharedBuffer>(0x20, 4);
            if (buffer.buffer.Length < size)
            {
                buffer.buffer = new byte[Utility.NextPowerOfTwo(size)];
            }
            return buffer;
        }

        /// <summary>
        /// Walks from the head and asks func about each node (see InsertComparsionFunc). An empty
        /// list takes the atom without calling func. If the walk ends undecided, func runs once
        /// more with the tail value as curr and default(T) as last, and the atom is appended unless
        /// that returns 2. Example: list 1,3,5, atom 4, func gives -1 when atom &lt; curr else 0:
        /// nodes 1 and 3 give 0, node 5 gives -1, so the list becomes 1,3,4,5.
        /// </summary>
        public static bool LinkedListInsert<T>(LinkedList<T> list, T atom, InsertComparsionFunc<T> func)
        {
            if ((list != null) && (atom != null))
            {
                if (list.Count == 0)
                {
                    list.AddFirst(atom);
                    return true;
                }
                LinkedListNode<T> node = list.First;
                LinkedListNode<T> node3 = null;
                while ((node != null) && (node.Value != null))
                {
                    T curr = node.Value;
                    // last is the previous node's value, or default(T) at the head.
                    T last = (node3 != null) ? node3.Value : default(T);
                    int num = func(atom, curr, last);
                    if (num == -1)
                    {
                        list.AddBefore(node, atom);
                        return true;
                    }
                    if (num == 1)
                    {
                        list.AddAfter(node3, atom);
                        return true;
                    }
                    if (num == 2)
                    {
                        return false;
                    }
                    node3 = node;
                    node = node.Next;
                }
                if (func(atom, node3.Value, default(T)) != 2)
                {
                    list.AddLast(atom);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Not a range clamp: each component is truncated toward zero to three decimals by scaling
        /// by 1000 and casting to int, so (1.23456, -0.0019, 2) becomes (1.234, -0.001, 2).
        /// </summary>
        public static Vector3 ClampVector3(Vector3 inputVec)
        {
            Vector3 vector = inputVec * 1000f;
            return new Vector3(((int) vector.x) / 1000f, ((int) vector.y) / 1000f, ((int) vector.z) / 1000f);
        }

        /// <summary>
        /// Bounds are inclusive and min is tested first: ClampInt(-3, 0, 10) is 0, ClampInt(12, 0,
        /// 10) is 10.
        /// </summary>
        public static int ClampInt(int val, int min, int max)
        {
            if (val < min)
            {
                return min;
            }
            if (val > max)
            {
                return max;
            }
            return val;
        }

        /// <summary>
        /// Uses local time, and hh is a 12-hour hour with no AM/PM marker, so 13:05:09 and 01:05:09
        /// on one day give the same string; also refreshes what lastDateTime returns.
        /// </summary>
        public static string GenerateDateTime()
        {
            s_lastDateTime = DateTime.Now.ToString("yyyy_MM_dd_hh_mm_ss");
            return s_lastDateTime;
        }

        public static int IntSignBitSet(int i)
        {
            return (int) (((ulong) i) >> 0x1f);
        }

        /// <summary>
        /// Quantizes an axis to five levels keeping its sign: magnitude below 0.45 gives 0, from
        /// 0.45 up to 0.75 gives ±0.5, 0.75 or more gives ±1; -0.6 becomes -0.5.
        /// </summary>
        public static float InputAxisRound(float val)
        {
            float num = Mathf.Abs(val);
            if (num < 0.45f)
            {
                return 0f;
            }
            if ((num >= 0.45f) && (num < 0.75f))
            {
                return (Mathf.Sign(val) * 0.5f);
            }
            return (Mathf.Sign(val) * 1f);
        }

        /// <summary>
        /// False when there is no host player or its entity is not a CtiLocalPlayer. With an
        /// ActorEntityWrapper controller it returns CollisionOverlapEX at the actor's current
        /// transform position and rotation with radiusScale and bodyLayers; any other controller
        /// type counts as stuck.
        /// </summary>
        public static bool CheckCharacterControllerStuck(Vector3 position, int bodyLayers, float radiusScale = 0.85f)
        {
            if (Singleton<CtiPlayerManager>.instance.HostPlayer == null)
            {
                return false;
            }
            CtiLocalPlayer player = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity as CtiLocalPlayer;
            if (player == null)
            {
                return false;
            }
            if (Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.playerController is ActorEntityWrapper)
            {
                ActorController actorCtr = (Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.playerController as ActorEntityWrapper).ActorCtr;
                return actorCtr.CollisionOverlapEX(actorCtr.Transform.position, actorCtr.Transform.rotation, radiusScale, bodyLayers);
            }
            return true;
        }

        /// <summary>
        /// No host player gives false; a controller that is not an ActorEntityWrapper gives true
        /// unchecked. Otherwise the actor must be grounded on a slope below MaxSlopeAngle, the
        /// probe point must be at or above c_swim_height, and the overlap test must find nothing.
        /// </summary>
        public static bool CheckDesiredPositionGrovable(Vector3 position, Vector3 fw, float radiusScale = 0.75f)
        {
            if (Singleton<CtiPlayerManager>.instance.HostPlayer == null)
            {
                return false;
            }
            if (!(Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.playerController is ActorEntityWrapper))
            {
                return true;
            }
            ActorController actorCtr = (Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.playerController as ActorEntityWrapper).ActorCtr;
            // For a unit ground normal n, Cross(n, Cross(fw, n)) is fw with its part along n
            // removed, i.e. forward flattened onto the ground. On flat ground with fw = (0,0,1)
            // and OverlapRadius 0.5 the probe is position + (0,0,0.5), and its y is tested.
            if ((!actorCtr.State.IsGrounded || (actorCtr.WorldGroundSurfaceAngle >= actorCtr.MaxSlopeAngle)) || ((position + (actorCtr.OverlapRadius * (Vector3.Cross(actorCtr.State.GroundSurfaceDirectNormal, Vector3.Cross(fw, actorCtr.State.GroundSurfaceDirectNormal))))).y < c_swim_height))
            {
                return false;
            }
            // The overlap uses the actor's current transform position, not position, turned to
            // face the flattened forward with up along the ground normal, with layer mask 8.
            Quaternion rotation = Quaternion.LookRotation(Vector3.Cross(actorCtr.State.GroundSurfaceDirectNormal, Vector3.Cross(fw, actorCtr.State.GroundSurfaceDirectNormal)), actorCtr.State.GroundSurfaceDirectNormal);
            return !actorCtr.CollisionOverlapEX(actorCtr.Transform.position, rotation, radiusScale, 8);
        }

        /// <summary>
        /// Tests the host at its cached position facing entityForward with radius scale 0.75; false
        /// when the host has no entity.
        /// </summary>
        public static bool CheckLocalPlayerGrovable()
        {
            CtiPlayerHandle hostPlayer = Singleton<CtiPlayerManager>.instance.HostPlayer;
            if (hostPlayer.playerEntity != null)
            {
                return CheckDesiredPositionGrovable(hostPlayer.playerEntity.cachedTrans.position, hostPlayer.playerEntity.entityActivity.entityForward, 0.75f);
            }
            return false;
        }

        public static void Vec3ToYawPitch(float x, float y, float z, out short yaw, out short pitch)
        {
            Vec3ToYawPitch(new Vector3(x, y, z), out yaw, out pitch);
        }

        /// <summary>
        /// Stores a direction in milliradians: LookRotation's Euler angles (0 to 360 degrees) are
        /// converted with π/180, multiplied by 1000 and truncated, so each fits a short (at most
        /// about 6283). Forward (1,0,0) has yaw 90 degrees, 1.5708 rad, stored as 1570. Looking 10
        /// degrees up gives Euler x 350, so pitch is 6108, not a negative value. Roll is not kept.
        /// </summary>
        public static void Vec3ToYawPitch(Vector3 forward, out short yaw, out short pitch)
        {
            Vector3 eulerAngles = Quaternion.LookRotation(forward).eulerAngles;
            yaw = (short) ((eulerAngles.y * 0.01745329f) * 1000f);
            pitch = (short) ((eulerAngles.x * 0.01745329f) * 1000f);
        }

        /// <summary>
        /// Inverse of Vec3ToYawPitch: milliradians back to degrees with 180/π, then Euler(pitch,
        /// yaw, 0) turns Vector3.forward, giving a unit vector. Yaw 1570 gives 89.95 degrees, about
        /// (1,0,0).
        /// </summary>
        public static Vector3 YawPitch2Forward(short yaw, short pitch)
        {
            return (Quaternion.Euler((((float) pitch) / 1000f) * 57.29578f, (((float) yaw) / 1000f) * 57.29578f, 0f) * Vector3.forward);
        }

        /// <summary>
        /// True only when the handle, its entity and the entity's handler, activity, data,
        /// cachedTrans, controller and the handler's AnimatorHandler are all non-null; the int
        /// overload repeats this chain, so change both together.
        /// </summary>
        public static bool IsPlayerValid(CtiPlayerHandle playerHandle)
        {
            if (playerHandle == null)
            {
                return false;
            }
            CtiAbstractPlayer playerEntity = playerHandle.playerEntity;
            return ((((((playerEntity != null) && (playerEntity.entityHandler != null)) && ((playerEntity.entityActivity != null) && (playerEntity.entityData != null))) && ((playerEntity.cachedTrans != null) && (playerEntity.playerController != null))) && (playerEntity.entityHandler.AnimatorHandler != null)) ? true : false);
        }

        /// <summary>
        /// An id that CtiPlayerManager.GetPlayer does not resolve gives false.
        /// </summary>
        public static bool IsPlayerValid(int playerId)
        {
            CtiPlayerHandle player = Singleton<CtiPlayerManager>.instance.GetPlayer(playerId);
            if (player == null)
            {
                return false;
            }
            CtiAbstractPlayer playerEntity = player.playerEntity;
            return ((((((playerEntity != null) && (playerEntity.entityHandler != null)) && ((playerEntity.entityActivity != null) && (playerEntity.entityData != null))) && ((playerEntity.cachedTrans != null) && (playerEntity.playerController != null))) && (playerEntity.entityHandler.AnimatorHandler != null)) ? true : false);
        }

        public static bool IsEntityValid(CtiAbstractPlayer player)
        {
            return ((player != null) && IsPlayerValid(player.Owner));
        }

        public static bool IsHostPlayerValid()
        {
            return IsPlayerValid(Singleton<CtiPlayerManager>.instance.HostPlayer);
        }

        public static bool IsHostPlayer(CtiAbstractPlayer entity)
        {
            return ((entity != null) && (entity.entityUid == Singleton<CtiPlayerManager>.instance.HostPlayerID));
        }

        public static bool IsHostPlayer(CtiPlayerHandle player)
        {
            return ((player != null) && (player.uid == Singleton<CtiPlayerManager>.instance.HostPlayerID));
        }

        /// <summary>
        /// The vehicle is the owner of the host's current action point; null when the host fails
        /// IsHostPlayerValid, its activity is not a CtiAbstractActivity, no action point exists, or
        /// the owner is not a VehicleController.
        /// </summary>
        public static VehicleController GetHostVehicle()
        {
            if (IsHostPlayerValid())
            {
                CtiAbstractActivity entityActivity = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.entityActivity as CtiAbstractActivity;
                if ((entityActivity != null) && (entityActivity.ActionPointer() != null))
                {
                    return (entityActivity.ActionPointer().Owner as VehicleController);
                }
            }
            return null;
        }

        /// <summary>
        /// Same path as GetHostVehicle, keeping the owner only when it is an ActorEntityWrapper.
        /// </summary>
        public static ActorEntityWrapper GetHostTitan()
        {
            if (IsHostPlayerValid())
            {
                CtiAbstractActivity entityActivity = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.entityActivity as CtiAbstractActivity;
                if ((entityActivity != null) && (entityActivity.ActionPointer() != null))
                {
                    return (entityActivity.ActionPointer().Owner as ActorEntityWrapper);
                }
            }
            return null;
        }

        public static ActionPoint GetHostActionPointer()
        {
            if (IsHostPlayerValid())
            {
                CtiAbstractActivity entityActivity = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.entityActivity as CtiAbstractActivity;
                if ((entityActivity != null) && (entityActivity.ActionPointer() != null))
                {
                    return entityActivity.ActionPointer();
                }
            }
            return null;
        }

        public static CtiEntityWrapper GetHostEntityWrapper()
        {
            if (IsHostPlayerValid())
            {
                return Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.playerController;
            }
            return null;
        }

        /// <summary>
        /// Null when the host is invalid or its controller is not an ActorEntityWrapper, through
        /// the ?. on the cast.
        /// </summary>
        public static ActorController GetHostActorController()
        {
            if (IsHostPlayerValid())
            {
                return (Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.playerController as ActorEntityWrapper)?.ActorCtr;
            }
            return null;
        }

        /// <summary>
        /// Saves "&lt;type number&gt;;&lt;sdkid&gt;" under SDK_Login, e.g. "2;abc". LoadSDKPref
        /// accepts exactly two parts after splitting on ';', so an sdkid containing ';' cannot be
        /// read back.
        /// </summary>
        public static void SaveSDKPref(E_SDK_TYPE type, string sdkid)
        {
            string str = ((int) type).ToString() + ";" + sdkid;
            PlayerPrefs.SetString("SDK_Login", str);
        }

        /// <summary>
        /// Outputs E_NONE and an empty id unless the stored string splits into two parts whose
        /// first is 1 or 2: "2;abc" gives type 2 and "abc", while "3;abc" gives false. int.Parse
        /// throws FormatException when the first part is not a number.
        /// </summary>
        public static bool LoadSDKPref(out E_SDK_TYPE type, out string sdkid)
        {
            type = E_SDK_TYPE.E_NONE;
            sdkid = string.Empty;
            if (PlayerPrefs.HasKey("SDK_Login"))
            {
                string str = PlayerPrefs.GetString("SDK_Login");
                char[] separator = new char[] { ';' };
                string[] strArray = str.Split(separator);
                if ((strArray != null) && (2 == strArray.Length))
                {
                    int num = int.Parse(strArray[0]);
                    if ((num > 0) && (num < 3))
                    {
                        type = (E_SDK_TYPE) num;
                        sdkid = strArray[1];
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gives true when no PlayerPM exists; otherwise TeamMateContainer.GetAgentGender decides
        /// from playerPM.equipAgent.
        /// </summary>
        public static bool LocalPlayerGender()
        {
            PlayerPM playerPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
            if (playerPM != null)
            {
                return TeamMateContainer.GetAgentGender(playerPM.equipAgent);
            }
            return true;
        }

        /// <summary>
        /// True for this one rid and false for every other.
        /// </summary>
        public static bool PlayerGenderFromRid(int rid)
        {
            return (rid == 1711000);
        }

        /// <summary>
        /// Maps PlayerPM.status 0 and 1 to lobby, 2 to match, 3 to loading, 4 to battle; any other
        /// status, or no PlayerPM, gives unknown.
        /// </summary>
        public static EGameStage PlayerGameStatus2GameStage()
        {
            PlayerPM playerPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
            if (playerPM != null)
            {
                if ((playerPM.status == 0) || (playerPM.status == 1))
                {
                    return EGameStage.E_GAME_STAGE_LOBBY;
                }
                if (playerPM.status == 2)
                {
                    return EGameStage.E_GAME_STAGE_MATCH;
                }
                if (playerPM.status == 3)
                {
                    return EGameStage.E_GAME_STAGE_LOADING;
                }
                if (playerPM.status == 4)
                {
                    return EGameStage.E_GAME_STAGE_BATTLE;
                }
            }
            return EGameStage.E_GAME_STAGE_UNKNOWN;
        }

        /// <summary>
        /// Extension method: sets the layer on obj, then depth first on every descendant through
        /// its child Transforms; a null obj does nothing.
        /// </summary>
        public static void SetLayerRecursively(this GameObject obj, int newLayer)
        {
            if (null != obj)
            {
                obj.layer = newLayer;
                foreach (Transform transform in obj.transform)
                {
                    if (null != transform)
                    {
                        SetLayerRecursively(transform.gameObject, newLayer);
                    }
                }
            }
        }

        /// <summary>
        /// False without a FightScenePM; otherwise true only for fightMode 7, as IsNewbieGuid does
        /// for 5.
        /// </summary>
        public static bool IsTitanMode()
        {
            FightScenePM fightScenePM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
            return (((fightScenePM != null) && (fightScenePM.fightMode == 7)) ? true : false);
        }

        public static bool IsNewbieGuid()
        {
            FightScenePM fightScenePM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
            return (((fightScenePM != null) && (fightScenePM.fightMode == 5)) ? true : false);
        }

        /// <summary>
        /// Returns a driver uid, or 0 for none. An id missing from FightScenePM.vehicles gives 0.
        /// With vehicleState 1 the stored driverUId is returned; otherwise remote players are
        /// scanned and the key of the first whose spawnTitan uid equals the id is returned, else 0.
        /// </summary>
        public static int GetVehicleDriver(int vehicleUId)
        {
            FightScenePM pM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
            FightVehiclePM vehicle = null;
            if (pM.vehicles.TryGetValue(vehicleUId, out vehicle))
            {
                if (vehicle.vehicleState == 1)
                {
                    return vehicle.driverUId;
                }
                Dictionary<int, RemoteFightPlayerPM>.Enumerator enumerator = pM.remotePlayers.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.Value.spawnTitan.uid == vehicleUId)
                    {
                        return enumerator.Current.Key;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Spreads Vector3.Angle's 0 to 180 over 0 to 360: when to is within 90 degrees of right
        /// the result is 360 minus the angle. With from forward and right (1,0,0), to = right gives
        /// 270, to = left gives 90, to = back gives 180.
        /// </summary>
        public static float CalculateAngle(Vector3 from, Vector3 to, Vector3 right)
        {
            float num = Vector3.Angle(from, to);
            return ((Vector3.Angle(right, to) < 90f) ? (360f - num) : num);
        }

        /// <summary>
        /// Scale is 1 below distance 10, 5 above 100, and linear between: 0.044444 * d + 0.555556
        /// gives 1 at 10 and about 5 at 100, so there are no jumps; d = 55 gives 3.
        /// </summary>
        public static float Distance2Scale(float distance)
        {
            if (distance < 10f)
            {
                return 1f;
            }
            if (distance > 100f)
            {
                return 5f;
            }
            return ((0.044444f * distance) + 0.555556f);
        }

        /// <summary>
        /// Return codes read by LinkedListInsert: -1 inserts atom before curr, 1 inserts it after
        /// the previous node, 2 rejects it and the call returns false, any other value moves on to
        /// the next node.
        /// </summary>
        public delegate int InsertComparsionFunc<T>(T atom, T curr, T last);
    }
}
