/*
 * Flies a transport plane in a straight line at constant speed, then hands the local player off to
 * parachuting or standing. Fly sets up the path, sound and plane camera. FixedUpdate advances the
 * plane each physics step and ends the flight when it passes the forced-jump point horizontally or
 * its time runs out. After that, it keeps requesting a parachute open until the host player is in
 * game, then destroys itself. OnLocalPlayerSpawn, subscribed in Awake, places the spawned player,
 * picks its state and camera, and swaps the sounds.
 */
using UnityEngine;
using Chiji.Game.Player;
using Chiji.Game.Data;
using Google.FlatBuffers;
using Chiji.Network;
using Chiji.Gameplay.Utilities;
using Chiji.Sound;
using io.dranonix.chiji_protocol;
namespace Chiji.Game
{
	public class CtiAirPlane :  MonoBehaviour
	{
		/// <summary>
		/// Y component given to the auto-parachute facing direction before it is normalized again,
		/// which tilts the camera downward.
		/// </summary>
		public const float s_autopara_lookdown = -0.3f;
		enum EState
		{
			E_STATE_NONE = 0,
			E_STATE_FLY = 1,
		}
		
		
		private EState m_state;
		/// <summary>
		/// Set when a flight finishes by either path, and never cleared; it drives the cleanup
		/// branch in FixedUpdate.
		/// </summary>
		private bool m_isEnd;
		private Vector3 m_fromPos;
		private Vector3 m_toPos;
		private Vector3 m_moveDir;
		private float m_velocity;
		private float m_ticks;
		private float m_duration;
		private Vector3 m_nextStart;
		private Vector3 m_nextEnd;
		private Vector3 m_forceParachutePos;
		AudioComponent mAudio;
		/// <summary>
		/// Horizontal parachuting area from the fight config; its x/y are compared against world
		/// x/z in OnLocalPlayerSpawn.
		/// </summary>
		Rect m_rc;
		
		private void Awake()
		{
			Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22066].BubbleEventHandler += OnLocalPlayerSpawn;
			io.dranonix.chiji.fbs.FightConfig cFightConfig = Singleton<StaticDataManager>.instance.GetFightSceneConfig();
			// Rect.Set takes x, y, width, height, so left and top become the rect origin.
			m_rc.Set(cFightConfig.ParachutingArgs.Value.CParachutingAreaLeft,cFightConfig.ParachutingArgs.Value.CParachutingAreaTop,cFightConfig.ParachutingArgs.Value.CParachutingAreaWidth,cFightConfig.ParachutingArgs.Value.CParachutingAreaHeight);
		}
		
		private void OnDestroy()
		{
			Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22066].BubbleEventHandler -= OnLocalPlayerSpawn;
		}
		
		public void Fly(Vector3 fromPos, Vector3 toPos,Vector3 forceParachutePoint, float duration)
		{
			// A call made while a flight is running is ignored; once a flight ends the state
			// returns to NONE, so Fly can start another.
			if(m_state == EState.E_STATE_NONE)
			{
				float cRangeMin = 1;
				float cRangeMax = 50.0f;
				
				BattleSoundClipPreload.instance.GetSoundInfo((int)BattleSoundClipPreload.PreloadSound.FlyAir,
				                                             ref cRangeMin, ref cRangeMax);
				AudioClip cAudioClip = BattleSoundClipPreload.instance.GetAudioClip((int)BattleSoundClipPreload.PreloadSound.FlyAir);
				// Only the minimum range is passed on; cRangeMax is read but unused here.
				mAudio = SoundManager.instance.PlaySoundEx(cAudioClip, cRangeMin, true, false, this.transform);
				m_fromPos= fromPos;
				m_toPos =toPos;
				m_forceParachutePos = forceParachutePoint;
				m_moveDir = (toPos - fromPos).normalized;
				m_duration = duration;
				// Constant speed that covers the path in exactly duration, e.g. 1000 units over 50
				// s gives 20 units/s, or 0.4 per 0.02 s fixed step.
				m_velocity = (toPos - fromPos).magnitude / m_duration;
				m_ticks = 0.0f;
				m_state = EState.E_STATE_FLY;
				transform.position = fromPos;
				Vector3 dir = (toPos - fromPos).normalized;
				
				transform.rotation = Quaternion.LookRotation(dir);
				
				// The camera is attached to the plane only on the first Fly, even if Fly runs
				// again later.
				if (!mbInitCamera)
				{
					mbInitCamera = true;
					
					CameraSystem.instance.battleCamera.AttachGameObject(gameObject, false);
					CameraSystem.instance.battleCamera.ChangeState(ECameraStateType.Plane);
					CameraSystem.instance.battleCamera.SetCameraFarNear(true);
				}
				
				EventManager.instance.BroadCast<Vector3, Vector3, Vector3>(EventID.EVT_AIRPLANE_BEGINFLY,fromPos, toPos, m_forceParachutePos);
			}
		}
		
		private void FixedUpdate()
		{
			
			if(m_state == EState.E_STATE_FLY)
			{
				float dt = Time.fixedDeltaTime;
				m_ticks += dt;
				transform.position += m_moveDir * m_velocity * dt;
				// Distances are compared in the horizontal plane only, as squares. With the forced
				// point 600 units out, the jump triggers on the first step beyond 600.
				Vector3 delta = transform.position-m_fromPos;
				delta.y = 0;
				Vector3 delta2 = m_forceParachutePos-m_fromPos;
				delta2.y = 0;
				if(delta.sqrMagnitude > delta2.sqrMagnitude)
				{
					// The plane crossed the forced-jump point, so a parachute open is requested
					// for the player.
					CtiCommoncmd.instance.Parachute((int)ParachutePacket.EParachuteStatus.OPEN,true);
					m_state = EState.E_STATE_NONE;
					m_isEnd = true;
					DisableMesh();
				}
				else if(m_ticks >= m_duration)
				{
					m_state = EState.E_STATE_NONE;
					DisableMesh();
					m_isEnd = true;
				}
			}
			else if(m_state == EState.E_STATE_NONE)
			{
				// Runs every fixed step after the flight. It re-sends the open request until the
				// host entity reports in-game, and then destroys the plane.
				if(m_isEnd && CtiPlayerManager.instance.HostPlayer != null)
				{
					CtiAbstractPlayer cPlayerEntity = CtiPlayerManager.instance.HostPlayer.playerEntity;
					if(cPlayerEntity.gameState == EPlayerGameState.E_PLAYER_GS_IN_GAME)
						Destroy(gameObject);
					else
						CtiCommoncmd.instance.Parachute((int)ParachutePacket.EParachuteStatus.OPEN,true);
				}
			}
		}
		
		public void EnableAutoParachute(bool enable, Vector3 targetPos)
		{
			autoParachute = enable;
			autoParachuteTarget = targetPos;
		}
		
		/// <summary>
		/// Hides the plane by disabling its renderers rather than destroying it, so the cleanup in
		/// FixedUpdate can still run.
		/// </summary>
		private void DisableMesh()
		{
			Renderer [] rens = transform.GetComponentsInChildren< Renderer >();
			if(rens != null && rens.Length > 0)
			{
				for(int i = 0; i < rens.Length; ++i)
				{
					rens[i].enabled = false;
				}
			}
		}
		
		private bool autoParachute = false;
		private Vector3 autoParachuteTarget;
		
		private bool mbInitCamera;
		private void OnLocalPlayerSpawn(ProxyModelUpdateEvent e)
		{
			CtiAbstractPlayer player = CtiPlayerManager.instance.HostPlayer.playerEntity;
			// The event payload is a FlatBuffers Vec3 holding the spawn position.
			Vec3 vec = Vec3.GetRootAsVec3(new ByteBuffer((byte[])e.updateObj) );
			Vector3 pos = this.transform.position;
			pos.y = vec.Y;
			
			// The plane's own x/z are kept only when the plane is inside the area and Y is above
			// 200. Otherwise the server position is used as is. For example, plane (100,500,100)
			// inside with Y 800 gives (100,800,100); Y 150 gives the server position.
			if(!m_rc.Contains(new Vector2(pos.x,pos.z)) || vec.Y <= 200)
			{
				pos = new Vector3(vec.X,vec.Y,vec.Z);
			}
			
			player.cachedTrans.position = pos;
			player.playerState = vec.Y > 200 ? EPlayerState.E_PLAYER_ST_PARACHUTING : EPlayerState.E_PLAYER_ST_IDLE;
			player.gameState = EPlayerGameState.E_PLAYER_GS_IN_GAME;
			
			if (autoParachute)
			{
				Vector3 faceDir = autoParachuteTarget - pos;
				faceDir.y =0;
				faceDir.Normalize();
				// A horizontal (1,0,0) becomes (1,-0.3,0), about (0.958,-0.287,0) after
				// normalizing.
				faceDir.y = s_autopara_lookdown;
				faceDir.Normalize();
				CameraSystem.instance.battleCamera.transform.forward = faceDir;
			}
			
			Vector3 forward = CameraSystem.instance.battleCamera.transform.forward;
			// Y is flattened so the player turns only around the vertical axis.
			forward.y = 0;
			
			if( player.entityActivity is CtiTPCPlayerActivity)
				(player.entityActivity as CtiTPCPlayerActivity).Parachute2LookAt(forward);
			else if(player.entityActivity is Chiji.Game.Entity.CtiAbstractActivity) {
				var entityActivity = (player.entityActivity as Chiji.Game.Entity.CtiAbstractActivity);
				entityActivity.LookAt(forward);
			}
			CameraSystem.instance.battleCamera.Attach( player.playerController, true);
			
			if (player.playerState == EPlayerState.E_PLAYER_ST_PARACHUTING)
			{
				CameraSystem.instance.battleCamera.ChangeState(autoParachute? ECameraStateType.Multi_ThirdPerson: ECameraStateType.Parachute);
			}
			else
			{
				// A ground spawn skips parachuting: the player stands and the camera returns to
				// the default view.
				CtiCommoncmd.instance.SendStand();
				CameraSystem.instance.battleCamera.ChangeState(ECameraStateType.Default);
				CameraSystem.instance.battleCamera.SetCameraFarNear(false);
			}
			AudioClip cAudioClip = BattleSoundClipPreload.instance.GetAudioClip((int)BattleSoundClipPreload.PreloadSound.Parachute);
			
			float cRangeMin = 1.0f;
			float cRangeMax = 50.0f;
			
			BattleSoundClipPreload.instance.GetSoundInfo((int)BattleSoundClipPreload.PreloadSound.Parachute,
			                                             ref cRangeMin, ref cRangeMax);
			SoundManager.instance.PlayUISound (cAudioClip, cRangeMin);
			if(mAudio != null)
			{
				// Stops the engine loop started in Fly.
				mAudio.Stop();
			}
			CtiCommoncmd.instance.SendMove(new Vector2(0,0.1f));
			Camera.main.gameObject.AddComponent<UnderWaterEffect>();
			
			// Unsubscribes so the spawn is handled once; the removal in OnDestroy then has no
			// handler left to remove.
			Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22066].BubbleEventHandler -= OnLocalPlayerSpawn;
			Umeng.Analytics.Event("Parachuting");
			EventManager.instance.BroadCast(EventID.EVT_PARACHUTE);
		}
		
	}
}
