/*
 * Draws and times the shrinking poison circle of a match, driven by safe-zone events from the
 * server's proxy model. Awake subscribes three handlers and OnDestroy removes them. Start spawns
 * the effect prefab and restores any step already stored in FightScenePM. SetAreaFromDTO fills
 * mAreaEx from the step DTO plus static SafeZone config. StartShrinking fixes the interpolation
 * endpoints and starts m_timer, and FixedUpdate lerps scale, position and mCurrentPosionRadius
 * until the step ends. Server elapsed time is added to the local timer, so a shrink that began
 * earlier on the server resumes partway through.
 */
namespace Chiji.Gameplay
{
    using Game;
    using Game.Data;
    using Io.Dranonix.ChijiProtocol.Pb;
    using Chiji.cache.proxy_model;
    using UnityEngine;
    using Chiji.Network;
    using SA.Common;
    using Chiji.Gameplay.Utilities;
    using Chiji.Util;
    using io.dranonix.chiji.fbs;

    public class CtiDamageArea : MonoBehaviour
    {
        /// <summary>
        /// One stage's circles: poison is where the circle starts and safe is where it ends. Speed
        /// is radius change per second, because FixedUpdate compares stepTime against seconds.
        /// </summary>
        public class AreaShapeEx
        {
            public int stage;
            public Vector3 safeCenter;
            public float safeRadius;
            public Vector3 poisonCenter;
            public float poisonRadius;
            public float speed;
            public float serverElapsedTime;

            public float stepTime
            {
                get
                {
                    // Full shrink time in seconds, for example poison 400, safe 200 and speed 10
                    // give 20 s.
                    return Mathf.Abs( poisonRadius - safeRadius ) / speed;
                }
            }
        }
        
        /// <summary>
        /// Effect scale at radius 1, since x and z are multiplied by the radius: radius 400 gives x
        /// and z scale 50. Start and StartShrinking then pin y to 100.
        /// </summary>
        private static Vector3                      s_defaultSize = new Vector3( 0.125f, 1.0f, 0.125f );
        /// <summary>
        /// Tracks only the first stage: WAIT_SHRINKING once step 1 is applied, SHRINKING after
        /// StartShrinking, and NA when that shrink ends or no damage area exists.
        /// </summary>
        public enum EFirstCircleState
        {
            E_FC_NOT_SPAWNED = 0,
            E_FC_WAIT_SHRINKING,
            E_FC_SHRINKING,
            E_FC_NA,
        }
        private GameObject                          m_damageAreaEft = null;
        private CtiStopWatch                        m_timer;
        public  AreaShapeEx                         mAreaEx = new AreaShapeEx();
        private ProxyModelHandler                   mProxyModelHandler = null;
        /// <summary>
        /// Radius read by IsExposedInDamageArea; only SetAreaFromLocalDTO and FixedUpdate write it,
        /// so it stays 0 until one of them runs.
        /// </summary>
        public  float                               mCurrentPosionRadius = 0;
        private EFirstCircleState                   m_fcState = EFirstCircleState.E_FC_NOT_SPAWNED;
        private Vector3                             m_scaleFrom;
        private Vector3                             m_scaleTo;
        private Vector3                             m_positionFrom;
        private Vector3                             m_positionTo;
        private float                               m_duration;
        /// <summary>
        /// Gates interpolation in FixedUpdate; StartShrinking and OnRecvSafeAreaSync set it, while
        /// reaching t = 1 or ForceSync's non-shrinking branch clears it.
        /// </summary>
        private bool                                m_started = false;
        public EFirstCircleState                    FCState { get { return m_fcState; } }
        /// <summary>
        /// Reads the state through the CtiGameplayFramework singleton and falls back to NA when no
        /// damage area is registered.
        /// </summary>
        public static EFirstCircleState getFirstCircleState()
        {
            if ( Game.CtiGameplayFramework.instance.m_damageArea != null )
                return Game.CtiGameplayFramework.instance.m_damageArea.FCState;
            return EFirstCircleState.E_FC_NA;
        }
        private void Awake()
        {
            // Handlers are attached in Awake, before Start reads the stored state; OnDestroy must
            // remove these same three.
            mProxyModelHandler = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();

            // Subscribe Server Event Handlers
            mProxyModelHandler.eventHandlers[ ( int )EventId.SYNC_START_SAFEZONE_BC_EVT ].BubbleEventHandler += OnRecvSafeAreaStep;
            mProxyModelHandler.eventHandlers[ ( int )EventId.SYNC_EVT_SAFE_AREA_SHRINK_BEGIN ].BubbleEventHandler += OnRecvSafeAreaStart;
            mProxyModelHandler.eventHandlers[ ( int )EventId.SYNC_EVT_SAFE_AREA_SYNC ].BubbleEventHandler += OnRecvSafeAreaSync;
        }

        private void Start()
        {
            // Later methods touch m_damageAreaEft without a null check, so they rely on this
            // prefab having loaded.
            SA.Common.Resource_t effect = Singleton<ResourceManager>.instance.GetAsset( "Exporter/Common/Effect/poisonRange", typeof( GameObject ), eResourceType.E_Prefab, false, false );
            if ( null != effect )
            {
                m_damageAreaEft = GameObject.Instantiate( effect.m_content ) as GameObject;
                // Parks the effect at a fixed off position until a step gives it a place.
                m_damageAreaEft.transform.position = new Vector3( -2000.0f, -2000.0f, -2000.0f );
                m_damageAreaEft.transform.rotation = Quaternion.identity;
                m_damageAreaEft.transform.localScale = s_defaultSize;
                m_damageAreaEft.AddComponent<DamageAreaEffect>();
            }

            SafeZoneStepDTO step = mProxyModelHandler.FightScenePM().safeZoneStep;
            // A value of -1 or less skips restoring; 0 passes here, but SetAreaFromDTO returns at
            // once for 0.
            if ( step.SafeZoneStep > -1 )
            {
                SetAreaFromDTO( mProxyModelHandler.FightScenePM().safeZoneStep );
                // If the shrink already began, resume it mid-way; otherwise show a static circle
                // at the safe center and safe radius.
                if ( mProxyModelHandler.FightScenePM().safeZoneShrinkStart )
                {
                    StartShrinking();
                }
                else
                {
                    m_damageAreaEft.transform.position = mAreaEx.safeCenter;
                    Vector3 scale = s_defaultSize * mAreaEx.safeRadius;
                    scale.y = 100.0f;
                    m_damageAreaEft.transform.localScale = scale;
                }
            }
        }
        private void OnDestroy()
        {
            if ( null != mProxyModelHandler )
            {
                mProxyModelHandler.eventHandlers[ ( int )EventId.SYNC_START_SAFEZONE_BC_EVT ].BubbleEventHandler -= OnRecvSafeAreaStep;
                mProxyModelHandler.eventHandlers[ ( int )EventId.SYNC_EVT_SAFE_AREA_SHRINK_BEGIN ].BubbleEventHandler -= OnRecvSafeAreaStart;
                mProxyModelHandler.eventHandlers[ ( int )EventId.SYNC_EVT_SAFE_AREA_SYNC ].BubbleEventHandler -= OnRecvSafeAreaSync;
            }
        }
        private void OnRecvSafeAreaStep( Chiji.Network.ProxyModelUpdateEvent bubbleEvent )
        {
            SafeZoneStepDTO dto = ( SafeZoneStepDTO )bubbleEvent.updateObj;
            SetAreaFromDTO( dto );
        }
        /// <summary>
        /// Reapplies the stored step. When no shrink is running it snaps to the poison circle,
        /// resets the timer and stops interpolation; here y stays radius times 1 rather than 100.
        /// </summary>
        public void ForceSync()
        {
            FightScenePM fsProxy = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM();
            if ( null != fsProxy )
            {
                SetAreaFromDTO( fsProxy.safeZoneStep );
                if ( fsProxy.safeZoneShrinkStart )
                {
                    StartShrinking();
                }
                else
                {
                    float radius = mAreaEx.poisonRadius;
                    m_scaleFrom = s_defaultSize * radius;
                    m_damageAreaEft.transform.localScale = m_scaleFrom;
                    m_damageAreaEft.transform.position = mAreaEx.poisonCenter;
                    m_timer.Reset();
                    m_started = false;
                }
            }
        }

        /// <summary>
        /// Uses the effect's current x/z center; a point exactly on the edge counts as inside. With
        /// center (0,0) and radius 100, point (60,80) is 100 away and not exposed.
        /// </summary>
        public bool IsExposedInDamageArea( Vector2 pos )
        {
            Vector2 center = new Vector2( m_damageAreaEft.transform.position.x, m_damageAreaEft.transform.position.z );
            float dis = ( Vector2.Distance( center, pos ) );
            return dis > mCurrentPosionRadius;
        }

        /// <summary>
        /// Takes radii and speed from the caller instead of config, forces stage 1 with no server
        /// elapsed time, snaps to the poison circle and broadcasts mAreaEx. It leaves m_fcState and
        /// m_started untouched.
        /// </summary>
        public void SetAreaFromLocalDTO( SafeZoneStepDTO dto, float shrinkVelocity, float safeZoneRadius, float damageZoneRadius )
        {
            mAreaEx.stage = 1;
            mAreaEx.safeCenter = new Vector3( dto.SafeZoneCenterX, 0.0f, dto.SafeZoneCenterY );
            mAreaEx.safeRadius = safeZoneRadius;
            mAreaEx.poisonCenter = new Vector3( dto.PoisonZoneCenterX, 0.0f, dto.PoisonZoneCenterY );
            mAreaEx.poisonRadius = damageZoneRadius;
            mAreaEx.speed = shrinkVelocity;
            mAreaEx.serverElapsedTime = 0;

            float radius = mAreaEx.poisonRadius;
            m_scaleFrom = s_defaultSize * radius;
            m_damageAreaEft.transform.localScale = m_scaleFrom;
            m_damageAreaEft.transform.position = mAreaEx.poisonCenter;
            mCurrentPosionRadius = mAreaEx.poisonRadius;
            Singleton<EventManager>.instance.BroadCast<AreaShapeEx>( EventID.AreaCircle_UpdateFromAreaShapeEx, mAreaEx );
        }
        /// <summary>
        /// Radii and speed come from config and centers and TickTime from the DTO. If the config
        /// lookup fails, mAreaEx keeps its earlier values.
        /// </summary>
        private void SetAreaFromDTO( SafeZoneStepDTO dto )
        {
            if ( 0 == dto.SafeZoneStep )
                return;

            // Server steps are 1-based and config is 0-based, so step 2 reads SafeZone(1).
            int step = dto.SafeZoneStep - 1;
            SafeZone? szConfig = StaticDataManager.instance.GetFightSceneConfig().SafeZone( step );
            if ( null != szConfig )
            {
                // SafeZone Config 不要修改
                mAreaEx.stage = dto.SafeZoneStep;
                if ( mAreaEx.stage == 1 )
                {
                    m_fcState = EFirstCircleState.E_FC_WAIT_SHRINKING;
                }
                mAreaEx.safeCenter = new Vector3( dto.SafeZoneCenterX, 0.0f, dto.SafeZoneCenterY );
                mAreaEx.safeRadius = szConfig.Value.Radius;
                mAreaEx.poisonCenter = new Vector3( dto.PoisonZoneCenterX, 0.0f, dto.PoisonZoneCenterY );
                mAreaEx.poisonRadius = szConfig.Value.PoisonRadius;
                mAreaEx.speed = szConfig.Value.PoisonSpeed;
                mAreaEx.serverElapsedTime = dto.TickTime;
            }
        }

        private void OnRecvSafeAreaStart( Chiji.Network.ProxyModelUpdateEvent bubbleEvent )
        {
            StartShrinking();
        }
        private void StartShrinking()
        {
            // Signed, unlike stepTime, so a poison radius at or below the safe radius lands under
            // the guard below.
            float trackTime = ( mAreaEx.poisonRadius - mAreaEx.safeRadius ) / mAreaEx.speed;
            Debug.Log( "Start Shrinking Time: " + trackTime.ToString( "F3" ) );
            if ( mAreaEx.stage == 1 )
            {
                m_fcState = EFirstCircleState.E_FC_SHRINKING;
                Singleton<EventManager>.instance.BroadCast( EventID.EVT_P1_START_SHRINKING );
            }
            else if ( mAreaEx.stage == 2 )
                Singleton<EventManager>.instance.BroadCast( EventID.EVT_P2_START_SHRINKING );
            else if ( mAreaEx.stage == 3 )
                Singleton<EventManager>.instance.BroadCast( EventID.EVT_P3_START_SHRINKING );

            // Stage start events have already fired at this point, but no interpolation starts.
            if ( trackTime < 0.0001f )
            {
                Debug.LogWarning( "PoisonRadius: " + mAreaEx.poisonRadius.ToString( "F3" ) + " Safe Radius: " + mAreaEx.safeRadius.ToString( "F3" ) + " Speed: " + mAreaEx.speed.ToString( "F3" ) );
                return;
            }


            m_duration = Mathf.Max( trackTime - mAreaEx.serverElapsedTime, 0.0f );
            m_scaleFrom = s_defaultSize * mAreaEx.poisonRadius;
            m_scaleFrom.y = 100.0f;
            m_scaleTo = s_defaultSize * mAreaEx.safeRadius;
            m_scaleTo.y = 100.0f;
            m_positionFrom = mAreaEx.poisonCenter;
            m_positionTo = mAreaEx.safeCenter;
            // Reset then Start makes ElapsedTime count from now; serverElapsedTime supplies the
            // time that passed before.
            m_timer.Reset();
            m_timer.Start();
            m_started = true;
        }
        private void FixedUpdate()
        {
            if ( m_started )
            {
                int elpased = m_timer.ElapsedTime();
                // t = (local seconds + server elapsed) / stepTime. With stepTime 20,
                // serverElapsedTime 5 and 2500 ms local, t = 0.375, and a 400 to 200 radius gives
                // 325. Clamping holds the final values once time overshoots.
                float t = Mathf.Clamp01( ( (float)elpased / 1000.0f + mAreaEx.serverElapsedTime ) / mAreaEx.stepTime );
                m_damageAreaEft.transform.localScale = Vector3.Lerp( m_scaleFrom, m_scaleTo, t );
                m_damageAreaEft.transform.position = Vector3.Lerp( m_positionFrom, m_positionTo, t );
                mCurrentPosionRadius = Mathf.Lerp( mAreaEx.poisonRadius, mAreaEx.safeRadius, t );
                // Stages above 3 end without any broadcast.
                if ( t >= 1.0f )
                {
                    m_started = false;
                    if ( mAreaEx.stage == 1 )
                    {
                        m_fcState = EFirstCircleState.E_FC_NA;
                        Singleton<EventManager>.instance.BroadCast( EventID.EVT_P1_END_SHRINKING );
                    }
                    else if ( mAreaEx.stage == 2 )
                        Singleton<EventManager>.instance.BroadCast( EventID.EVT_P2_END_SHRINKING );
                    else if ( mAreaEx.stage == 3 )
                        Singleton<EventManager>.instance.BroadCast( EventID.EVT_P3_END_SHRINKING );
                }
            }
        }
        /// <summary>
        /// Reads the sync from FightScenePM rather than the event payload. It ignores syncs whose
        /// step has no config or differs from the stored step. Otherwise it rebases
        /// serverElapsedTime and restarts the timer against the endpoints last set by
        /// StartShrinking.
        /// </summary>
        private void OnRecvSafeAreaSync( Chiji.Network.ProxyModelUpdateEvent bubbleEvent )
        {
            SafeZoneSyncDTO dto = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().safeZoneSync;
            if( dto.SafeZoneStep > -1 )
            {
                int step = dto.SafeZoneStep;
                SafeZone? szConfig = StaticDataManager.instance.GetFightSceneConfig().SafeZone( step - 1 );
                int validStep = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().safeZoneStep.SafeZoneStep;
                
                if ( null == szConfig || step != validStep )
                {
                    Debug.LogWarning( "SafeZoneSync step." );
                    return;
                }

                mAreaEx.serverElapsedTime = dto.ElapsedTime;
                m_timer.Reset();
                m_timer.Start();
                m_started = true;
            }
        }

        
    }
}
