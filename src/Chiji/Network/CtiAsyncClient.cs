/*
 * Drives the networked battle clock. A fixed tick adds elapsed stopwatch time into logic frames,
 * and each frame runs local events, command generation, physics and frame-sync tail recording.
 * Server snapshot packets move forward the newest known server frame and time. GameInit loads
 * battle config and starts the command generator and frame sync, but the tick loop stays idle
 * until the peer is connected and the first snapshot has cleared m_gameInit; that snapshot then
 * sets the local frame and time to the server's. When the local frame falls behind a snapshot, the
 * tick jumps forward to the snapshot time plus the estimated server lag, so local prediction stays
 * ahead of the server. Connect and disconnect callbacks add and drop the snapshot handlers and
 * ping monitor, and a reconnect flag makes the next snapshot restore the host player's state.
 */
using UnityEngine;
using System.Collections;
using Chiji.Gameplay.Utilities;
using Chiji.Sound;
using Chiji.Game.Entity;
using io.dranonix.chiji_protocol;
using Google.FlatBuffers;
using Chiji.Game.Player;
using Chiji.Game;
using Chiji.Util;
using Calrorel.Network;
using Chiji.cache.proxy_model;
using Chiji.PhysX;


namespace Chiji.Network
{
	/// <summary>
	/// Serves both as a singleton network client with a fixed tick from its base class and, through
	/// explicit members at the end, as an INetworkClient.
	/// </summary>
	public class CtiAsyncClient : CtiBaseNetworkClient<CtiAsyncClient>, INetworkClient
	{
		/// <summary>
		/// Length of one logic frame in milliseconds; GameInit overwrites it from battle config,
		/// and every time-to-frame conversion here divides or multiplies by it.
		/// </summary>
		public static CtiCryptValue c_client_tick_interval = 30;
		public static bool c_client_trusted = false;

		/// <summary>
		/// Milliseconds accumulated but not yet turned into logic frames; the tick loop drains it
		/// one whole interval at a time.
		/// </summary>
		int m_gameTimeResidual;
		/// <summary>
		/// Newest server frame seen; it is -1 until GameInit or a snapshot sets it, and snapshots
		/// only ever move it forward.
		/// </summary>
		int m_snapshotGameFrame = -1;

		int m_gameFrame;
		int m_gameTime;
		int m_realGameTime;
		/// <summary>
		/// Set from GameInit until the first snapshot arrives; while it is set the tick returns
		/// early, and that snapshot resets the local clock and clears it.
		/// </summary>
		bool m_gameInit;
		/// <summary>
		/// When set, the next snapshot is passed to ProcessReconnect once and the flag is cleared.
		/// </summary>
		bool m_processDisconnection;

		int m_snapshotSequence;
		int m_snapshotGameTime;

		CtiPhysics m_physics;
		CtiStopWatch m_timer;
		/// <summary>
		/// Guards GameInit and GameUninit so that each does its work only once per battle.
		/// </summary>
		bool m_hasGameLast;
		protected int m_peerConnType = -1;

		/// <summary>
		/// Estimated number of frames the server lags behind, recomputed on each connected tick
		/// from the round trip time and ping.
		/// </summary>
		int m_serverFrameLate;

		public CtiAsyncClient()
		{
		}

		#region props

		/// API: 用于游戏主逻辑的帧序号
		public int gameFrame { get { return m_gameFrame; } }

		/// API: 服务器帧序号 + 预测延时
		public int clientFrame { 
			get {
				// Real time plus the lag, in whole frames; e.g. real time 600, lag 4 frames at 30
				// ms gives (600+120)/30 = 24.
				return Mathf.FloorToInt((m_realGameTime + serverTimeLate) * 1f / c_client_tick_interval);
			}
		}

		/// API: 游戏逻辑时间
		public int gameTime { get { return m_gameTime; } }

		/// API: 游戏真实时间
		public int realGameTime { get { return m_realGameTime; } }

		/// API: 最新收到的快照序号
		public int snapshotSequence { get { return m_snapshotSequence; } }

		/// API: 最新收到的快照的服务器帧序号
		public int snapshotGameFrame { get { return m_snapshotGameFrame; } }

		/// API: 最新收到的快照的服务器时间戳
		public int snapshotGameTime { get { return m_snapshotGameTime; } }


		/// 服务器帧滞后
		public int serverFrameLate { get { return m_serverFrameLate; } }

		/// 服务器时间戳滞后
		public int serverTimeLate { get { return m_serverFrameLate * c_client_tick_interval; } }

		/// 游戏是否已初始化
		public bool gameInitialized { get { return m_gameInit; } }

		#endregion

		/// <summary>
		/// Does nothing if a peer is already held. Otherwise it reuses the pooled peer for
		/// handleUid when one is given and found, and creates one if not. The peer is adopted, with
		/// its callbacks and nonblocking ping messages set up, only when the resulting handle
		/// differs from the stored one.
		/// </summary>
		public override void CreatePeer(int index, int handleUid = -1)
		{
			if (m_peer == null)
			{
				CtiMessageHandler peer = null;
				int outid = handleUid;
				if (handleUid >= 0)
				{
					peer = CtiPeerPool.getPeer(handleUid);
				}
				if (peer == null)
				{
					peer = CtiPeerPool.createPeer(index, out outid);
				}
				if (peer != null && outid != m_peerHandle)
				{
					m_peerHandle = outid;
					m_peer = peer;
					m_peer.AddDelegateOnConnected(OnPeerConnected);
					m_peer.AddDelegateOnClosed(OnPeerDisconnected);

					m_peer.AddNonblockMessage((int)Packets.PING);
					m_peer.AddNonblockMessage((int)Packets.PONG);
					m_peer.AddNonblockMessage((int)Packets.RTT_OK);
				}
			}
		}


		// MARK: - public methods

		/// 初始化游戏
		public void GameInit()
		{
			if (!m_hasGameLast)
			{
				m_hasGameLast = true;
				m_gameInit = true;

				m_snapshotSequence = 0;
				m_realGameTime = 0;
				m_gameTimeResidual = 0;
				m_gameFrame = 0;
				m_gameTime = 0;
				m_serverFrameLate = 0;

				// Battle settings come from the fight scene proxy model; TickInterval sets both
				// the frame length and the prediction value.
				var fightScenePM = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM();

				// InterpoTime is in milliseconds and is stored as seconds.
				Util.CtiUtility.c_interpo_time = fightScenePM.battleConf.InterpoTime * 0.001f;			// 插值延时
				Util.CtiUtility.c_client_prediction = fightScenePM.battleConf.TickInterval;			// 本地预测延时
				// A threshold of zero or less in the config falls back to 30.
				Util.CtiUtility.c_frame_drop_threshold = fightScenePM.battleConf.FrameDropThreshold > 0? fightScenePM.battleConf.FrameDropThreshold: 30;   //丢帧判断阈值
				CtiAsyncClient.c_client_tick_interval = fightScenePM.battleConf.TickInterval;
				CtiAsyncClient.c_client_trusted = fightScenePM.battleConf.TrustedByClient;

				// Seeds the snapshot frame and time from the scene model so the frame catch-up in
				// the tick has a reference point before any snapshot packet arrives.
				m_snapshotGameFrame = fightScenePM.currentFrame;
				m_snapshotGameTime = fightScenePM.currentServerTime;
				m_snapshotSequence = m_snapshotGameFrame;

				// Both the generator and frame sync are used on every logic frame by OnFixedTick.
				CtiUsercmdGenerator.CreateInstance();
				CtiFrameSync.instance.StartService();
				if (m_pingMon != null)
				{
					m_pingMon.Reset();
				}
			}
		}

		/// 反初始化游戏
		public void GameUninit()
		{
			if (m_hasGameLast)
			{
				m_hasGameLast = false;
				m_gameInit = false;
				// Frame sync is stopped before it and the generator are destroyed; the snapshot
				// dispatchers are then removed so later packets no longer reach this client.
				CtiFrameSync.instance.StopService();
				CtiUsercmdGenerator.DestroyInstance();
				CtiFrameSync.DestroyInstance();
				if (m_peer != null)
				{
					m_peer.DeregisterAllDispatchers((int)Packets.SNAPSHOT_SYNC);
					m_peer.DeregisterAllDispatchers((int)Packets.SNAPSHOT_ACK);
				}
			}

		}

		// MARK: - member methods

		protected override void Init()
		{
			// The stopwatch started here supplies every delta that feeds the tick's residual.
			m_timer.Start();

			if (m_physics == null)
			{
				m_physics = CtiPhysics.instance();
			}
		}

		protected override void UnInit()
		{
			// Ends any running battle first, then returns the peer handle to the pool and unhooks
			// the connection callbacks.
			GameUninit();
			if (m_peer != null)
			{
				CtiPeerPool.releasePeer(m_peerHandle);
				m_peerHandle = -1;
				m_peer.RemoveDelegateOnConnected(OnPeerConnected);
				m_peer.RemoveDelegateOnClosed(OnPeerDisconnected);
			}
		}

		/// 连接成功回调
		public void OnPeerConnected()
		{
			// The ping monitor is created once per connection with a one-second probe interval,
			// while the snapshot handlers are registered on every connect. The reconnect flag is
			// copied from the global setting so that a reconnect to battle runs ProcessReconnect
			// on the next snapshot.
			if (m_pingMon == null)
			{
				m_pingMon = new PingMonitor(m_peer, (int)Packets.PING, (int)Packets.PONG, (int)Packets.RTT_OK);
				m_pingMon.intervalTime = 1000;	// 1秒钟一个rtt包
			}

			m_peer.RegisterDispatcher((int)Packets.SNAPSHOT_SYNC, OnServerSnapshotPacket);
			m_peer.RegisterDispatcher((int)Packets.SNAPSHOT_ACK, OnClientSnapshotAck);
			m_processDisconnection = CtiUtility.s_is_reconnect_to_battle;
		}

		/// 连接断开回调
		public void OnPeerDisconnected()
		{
			// Drops the ping monitor and snapshot handlers and clears unacknowledged commands, lag
			// statistics and generator state, so the next connection starts with empty queues.
			if (m_pingMon != null)
			{
				m_pingMon.Release();
				m_pingMon = null;
			}

			m_peer.DeregisterDispatcher((int)Packets.SNAPSHOT_SYNC, OnServerSnapshotPacket);
			m_peer.DeregisterDispatcher((int)Packets.SNAPSHOT_ACK, OnClientSnapshotAck);

			CtiUsercmdGenerator.instance.CleanUpAllUnackedPackets();
			CtiUsercmdGenerator.instance.ResetLagStats();
			CtiUsercmdGenerator.instance.Clear();
		}

		/// 重连后清除队列变量
		public void ReconnectSync()
		{
			// Makes the next snapshot go through ProcessReconnect.
			m_processDisconnection = true;
		}

		protected override void OnFixedTick()
		{
			if(m_hasGameLast)
			{
				{
					// 计算离上一次产生逻辑帧的时间
					int delta = m_timer.UpdateDelta(100);
					// Both clocks take in elapsed time before the connection and init checks, so
					// time keeps building up while the loop is idle; the first snapshot resets it.
					m_gameTimeResidual += delta;
					m_realGameTime += delta;

					if (m_physics != null)
					{
						// 没有连接成功，不要处理
						if (!m_peer.IsConnected())
							return;

						// 游戏未初始化，不要处理
						if (m_gameInit)
							return;

						// >>> [1.1] 计算服务器时间延时，用于本地预测
						m_serverFrameLate = Mathf.CeilToInt((CtiUsercmdGenerator.instance.Rtt / 2 + ping + c_client_tick_interval) / (c_client_tick_interval * 1.0f));

						// >>> [1.2] 尝试纠正本地时间戳

						var player = CtiPlayerManager.instance.HostPlayer.playerEntity;
						// 当本地逻辑帧落后于服务器推送帧，将游戏逻辑时间推进到延时后的逻辑时间
						if (m_gameFrame < m_snapshotGameFrame)
						{
							// 本地帧推进没问题，但是时间戳跳跃和漏掉了，必须按照服务器时间计算
							m_gameTimeResidual += m_snapshotGameTime + serverTimeLate - m_gameTime;
							// Example at 30 ms: gameTime 300 at frame 10, residual 10, snapshot
							// frame 20 at time 600, lag 60 ms. Residual becomes 10+600+60-300 =
							// 370, which rounds to 12 frames. Residual is set to one interval and
							// frame and time move on by 11, to 21 and 630. The loop below then
							// runs once, reaching frame 22 at 660.
							var frames = Mathf.RoundToInt(m_gameTimeResidual * 1.0f / c_client_tick_interval);
							m_gameTimeResidual = c_client_tick_interval;
							m_gameFrame += frames - 1;
							m_gameTime += (frames - 1) * (int)c_client_tick_interval;
						}

						// 当游戏真实时间小于服务器时间，将保存真实时间的变量追踪到服务器时间
						if (m_realGameTime < m_snapshotGameTime)
						{
							// Real time is never left behind the newest snapshot time.
							m_realGameTime = m_snapshotGameTime;
						}

						// >>> [1.3] 逻辑帧处理
						while (m_gameTimeResidual >= c_client_tick_interval)
						{
							// Each pass uses up one interval of residual; real time also takes in
							// whatever elapsed during the previous pass.
							m_gameFrame++;
							m_gameTime += c_client_tick_interval;
							m_gameTimeResidual -= c_client_tick_interval;
							m_realGameTime += m_timer.UpdateDelta(100);


							// 只处理服务器快照之后的帧
							if (m_gameFrame > m_snapshotGameFrame)
							{
								// 侦测本地事件
								CtiLocalEventService.PushLocalEvents(m_gameFrame);

								// 开始处理当前帧
								CtiUsercmdGenerator.instance.BeginFrame();

								// 执行命令和本地事件
								CtiLocalEventService.ApplyLocalEvents(m_gameFrame);

								// 将本地事件转化为服务器指令
								CtiLocalEventService.ParseLocalEvents2NetworkCmds(m_gameFrame);

								// 将移动指令放到指令包末尾
								CtiUsercmdGenerator.instance.FillMovementCmd();

								// 执行物理模拟步骤
								m_physics.Simulate(c_client_tick_interval * 0.001f);

								// 记录历史消息队列和尾帧数据
								CtiFrameSync.instance.UpdateTail(m_gameFrame);

								// 收尾当前帧处理
								CtiUsercmdGenerator.instance.EndFrame();
							}
						}

						// Sends the collected commands once per tick after all frames, whether or
						// not any frame ran; frames at or before the snapshot frame only moved the
						// counters above.
						CtiUsercmdGenerator.instance.Flush();
					}
				}
			}
		}

		/// 服务器对客户端快照包应答
		private void OnClientSnapshotAck(Packet pkt)
		{
			// Empty acks are ignored; each frame number listed in the FlatBuffers ack is
			// acknowledged on its own with the command generator.
			if(pkt.dataLength > 0)
			{
				var ack = SnapshotAck.GetRootAsSnapshotAck(new ByteBuffer(pkt.data));
				if(ack.FrameNumbersLength > 0)
				{
					for(int i = 0; i < ack.FrameNumbersLength; i++)
					{
						CtiUsercmdGenerator.instance.AcknownledgeReceivedPacket(ack.FrameNumbers(i));
					}
				}
			}
		}

		/// <summary>
		/// Restores state after a reconnect from one snapshot. In titan mode it revives the host
		/// when its scene-model state is 10, and for each remote player it replays a titan spawn or
		/// an explosion. It then reapplies pose, weapon and camera from the host's own snapshot
		/// entry.
		/// </summary>
		void ProcessReconnect(z_SyncSnapShot obj){
			// Elapsed battle time is the server frame times the interval; e.g. frame 200 at 30 ms
			// gives 6000.
			CtiStatisticUtil.instance.battleElapsedTime = obj.ServerFrameNo * (int)c_client_tick_interval;
			bool hasRebornTitan = false;
			if(CtiUtility.IsTitanMode())
			{
				var fightPM = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM();
				if(fightPM != null)
				{
					foreach(var player in fightPM.remotePlayers)
					{
						var remotePlayer = player.Value;
						if(remotePlayer != null)
						{
							if(remotePlayer.uid == CtiPlayerManager.instance.HostPlayerID && remotePlayer.playerState == 10)
							{
								var rebornPlayerHandle = CtiPlayerManager.instance.GetPlayer(remotePlayer.uid);
								rebornPlayerHandle.playerEntity.entityActivity.Reborn();

								var vec3 = Vec3.GetRootAsVec3(new ByteBuffer(remotePlayer.pos));
								Vector3 pos = new Vector3(vec3.X, vec3.Y, vec3.Z);
								rebornPlayerHandle.playerEntity.entityActivity.SetEntityPosition(pos);

								var quat = new compressed_quaternion();
								Quaternion dir = quat.FromI32ToQuaternion(remotePlayer.quat);
								rebornPlayerHandle.playerEntity.entityActivity.SetEntityRotation(dir);

								EventManager.instance.BroadCast(EventID.Battle_MainOpen);
							}
							var rebornRemotePlayer = CtiPlayerManager.instance.GetPlayer(remotePlayer.uid).playerEntity;
							var pilotPlayerEntity = CtiPlayerManager.instance.GetPlayer(remotePlayer.spawnTitan.uid).playerEntity;
							// The entity found through spawnTitan.uid becomes master when the
							// remote entry is the host, member otherwise.
							pilotPlayerEntity.syncState = remotePlayer.uid == CtiPlayerManager.instance.HostPlayerID ? SyncEntityState.SyncState_Master : SyncEntityState.SyncState_Member;
							if(remotePlayer.spawnTitan.isActive){
								CtiSequence.instance.SyncPlaySpawnTitan(rebornRemotePlayer, pilotPlayerEntity, rebornRemotePlayer.entityUid == CtiPlayerManager.instance.HostPlayerID);
								FightVehiclePM tmpRemoteTitan = null;
								// The titan pose is applied only when its vehicle exists in the
								// scene model.
								if(fightPM.vehicles.TryGetValue(remotePlayer.spawnTitan.uid, out tmpRemoteTitan)){
									var titanVec3 = Vec3.GetRootAsVec3(new ByteBuffer(tmpRemoteTitan.pos));
									pilotPlayerEntity.entityActivity.SetEntityPosition(new Vector3(titanVec3.X, titanVec3.Y, titanVec3.Z));

									pilotPlayerEntity.entityActivity.SetEntityRotation(CtiUtility.c_quat_compressor.FromI32ToQuaternion(tmpRemoteTitan.dir));
								}
								// Once any titan is active, the host's snapshot pose and weapon
								// deploy below are skipped.
								hasRebornTitan = true;
							}
							else{
								CtiSequence.instance.SyncPlaySpawnExplosion(rebornRemotePlayer, pilotPlayerEntity, rebornRemotePlayer.entityUid == CtiPlayerManager.instance.HostPlayerID);
							}
						}

					}
				}
			}
			for (int i = 0; i < obj.SnapshotsLength; ++ i)
			{
				var pack = obj.Snapshots[i];
				if (pack != null)
				{
					if (pack.Uid == CtiPlayerManager.instance.HostPlayerID)
					{
						var player = CtiPlayerManager.instance.HostPlayer.playerEntity;

						CtiSnapShotData shotData = new CtiSnapShotData();
						CtiSnapshotUtility.BuildSnapshot (pack, shotData);

						// The snapshot pose is applied only when the host is not steering and no
						// titan was respawned.
						if (!(player.entityActivity as CtiAbstractActivity).IsSteer && !hasRebornTitan)
						{
							var collection = new compressed_quaternion();
							var collection2 = new compressed_64bit_postion();
							player.entityActivity.SetEntityRotation(collection.FromI32ToQuaternion(shotData.rotation));
							player.entityActivity.SetEntityPosition(collection2.FromI64ToVector(shotData.position));
						}

						if (player.gameState == EPlayerGameState.E_PLAYER_GS_IN_GAME)
						{
							if(!hasRebornTitan)
							{
								player.WeaponModule.Deploy();
							}
							if(CtiUtility.IsTitanMode() == false)
							{
								// 开自动伞
								if (player.playerState == EPlayerState.E_PLAYER_ST_PARACHUTING)
								{
									CameraSystem.instance.battleCamera.ChangeState(ECameraStateType.Parachute);
									AudioClip ac = BattleSoundClipPreload.instance.GetAudioClip(BattleSoundClipPreload.E_AUDIO_CLIP_ID.E_OPEN_PARACHUTE);
									SoundManager.instance.PlayUISound(ac);

									// Sends a small forward move after the parachute camera and
									// sound.
									CtiCommoncmd.instance.SendMove (new Vector2 (0, 0.1f));
								}
								else
								{
									CameraSystem.instance.battleCamera.ChangeState((player.entityActivity as CtiAbstractActivity).IsSteer ? ECameraStateType.FirstPersonSteer : ECameraStateType.ThirdPerson);
									CameraSystem.instance.battleCamera.SetCameraFarNear(false);
								}

								CameraSystem.instance.battleCamera.Attach(player.playerController, false);

								#region 加入水下效果
								// An underwater effect component is added to the main camera every
								// time this branch is reached.
								Camera.main.gameObject.AddComponent<UnderWaterEffect>();
								#endregion
							}
						}
						// Only the first snapshot entry for the host is processed.
						break;
					}
				}
				
			}
			
			
		}

		/// 接收服务器帧同步包
		void OnServerSnapshotPacket(Packet pkt)
		{
			if(pkt.dataLength > 0)
			{
				// The raw packet data goes to the command generator before it is parsed.
				CtiUsercmdGenerator.instance.MagicData(pkt.data, pkt.dataLength);

				// 获取服务器帧
				var snapshot = new z_SyncSnapShot();
				var offset = 0;
				snapshot.read(pkt.data, ref offset);

				// Snapshots whose frame is older or equal do not move the stored frame, time or
				// sequence back, but they are still handled below.
				if(snapshot.ServerFrameNo > m_snapshotGameFrame)
				{
					m_snapshotGameFrame = snapshot.ServerFrameNo;
					m_snapshotGameTime = snapshot.ServerTime;
					m_snapshotSequence = m_snapshotGameFrame;
				}

				if (m_hasGameLast && m_processDisconnection)
				{
					m_processDisconnection = false;
					ProcessReconnect(snapshot);
				}

				// The first snapshot after GameInit sets frame, game time and real time to the
				// server's values, zeroes residual and lag, and drops stale unacknowledged
				// commands, which frees the tick loop.
				if(m_gameInit)
				{

					// 如果是初始化阶段，直接将本地逻辑时间赋值为服务器同步时间
					m_gameInit = false;
					m_gameFrame = m_snapshotGameFrame;
					m_gameTime = m_snapshotGameTime;
					m_realGameTime = m_snapshotGameTime;
					m_gameTimeResidual = 0;
					m_serverFrameLate = 0;

					// 只有初始化才更新启动时间（断线重连的情况下要保留已经产生的历史帧）
					CtiUsercmdGenerator.instance.CleanUnacknownledgedPackets(m_gameFrame);
					CtiUsercmdGenerator.instance.ResetLagStats();
				}

				// Every snapshot during a battle, including the first, is passed to frame sync.
				if(m_hasGameLast)
				{
					// 服务器给出的信息包含全部实体的坐标信息
					// 考虑到网络信息一致性，可以接受本地预测产生的部分误差，以网络同步为主

					// 处理服务器快照包，分为三部分
					// 1. 服务器给出的静态信息（移动指令时序日志）
					// 2. 服务器给出的历史帧的摘要信息（服务器给出逻辑上N-50至N-X的帧数据）
					// 3. 服务器指令生命周期（分为当前帧指令、尾部指令）
					CtiFrameSync.instance.ProcessServerSnapshot(snapshot);
				}
			}
		}

		/// <summary>
		/// Without a connected peer the packet is released instead of sent.
		/// </summary>
		public override void Send(Packet pkt, bool immediate = true, System.Collections.Hashtable args = null)
		{
			if(m_peer != null && m_peer.IsConnected())
			{
				m_peer.Send(pkt, immediate, args);
			}
			else
			{
				pkt.Release();
			}
		}

		#region 接口实现

		/// <summary>
		/// The explicit interface members forward to the base class methods.
		/// </summary>
		bool INetworkClient.Connect(string ip, ushort port)
		{
			return Connect(ip, port);
		}

		bool INetworkClient.Connect(HostInfo hostInfo)
		{
			return Connect(hostInfo);
		}

		void INetworkClient.Reconnect()
		{
			Reconnect();
		}

		bool INetworkClient.IsConnected()
		{
			return IsConnected();
		}

		void INetworkClient.Close()
		{
			Close();
		}

		void INetworkClient.AddDelegateOnConnected(VoidCallback cb)
		{
			AddDelegateOnConnected(cb);
		}

		void INetworkClient.AddDelegateOnClosed(VoidCallback cb)
		{
			AddDelegateOnClosed(cb);
		}

		void INetworkClient.RemoveDelegateOnConnected(VoidCallback cb)
		{
			RemoveDelegateOnConnected(cb);
		}

		void INetworkClient.RemoveDelegateOnClosed(VoidCallback cb)
		{
			RemoveDelegateOnClosed(cb);
		}

		#endregion

	}
}
