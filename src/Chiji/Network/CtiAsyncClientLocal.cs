/*
 * Runs battle frames against an in-process server pipe. Connect links a local pipe to a server
 * pipe. Tick turns stopwatch time into fixed logic frames and runs local events, commands, physics
 * and frame-sync tail recording for each one. There is no snapshot handling or lag catch-up, so
 * every accumulated frame is simulated once the pipe is connected. Pipe establish and release
 * events are passed on to the public connected and disconnected callbacks.
 */
using UnityEngine;
using Google.FlatBuffers;
using io.dranonix.chiji_protocol;
using Chiji.Util;
using Chiji.Game;
using Chiji.PhysX;
using Calrorel.Network;
using Chiji.Game.Entity;

namespace Chiji.Network
{
	public class CtiAsyncClientLocal : Singleton<CtiAsyncClientLocal>
	{
		/// <summary>
		/// Frame length in milliseconds, set from battle config by GameInit.
		/// </summary>
		public static CtiCryptValue c_client_tick_interval = 30;

		CtiLocalNetworkPipe m_peer = new CtiLocalNetworkPipe();

		int m_gameTimeResidual;
		int m_gameFrame;
		int m_gameTime;
		int m_realGameTime;
		bool m_gameInit;

		public VoidCallback onConnectedCallback;
		public VoidCallback onDisconnectedCallback;

		/// <summary>
		/// Server pipe that Connect attached to; Close acts only while it is set.
		/// </summary>
		IPipe m_owner;
		int m_snapshotSequence;

		CtiPhysics m_physics;
		CtiStopWatch m_timer;
		bool m_hasGameLast;
		protected int m_peerConnType = -1;

		int m_serverFrameLate;

		#region 网络连接相关函数

		public void Connect(AbstractServerNetworkPipe<Packet> srv)
		{
			// Nothing happens for a null server or when the pipe is already connected.
			if (srv != null && !m_peer.IsConnected())
			{
				m_peer.Establish(srv);
				m_owner = srv;
			}
		}

		/// 关闭连接
		public void Close()
		{
			// 防止多次调用Close函数：在连接没有成功的情况下，CtiApplication.AppReleaseShutdown刚好也会调用
			if(m_peer != null && m_owner != null)
			{
				// Clearing the owner turns any later Close call into a no-op.
				m_peer.Release(m_owner);
				m_owner = null;
			}
		}


		public int gameFrame { get { return m_gameFrame; } }
		public int clientFrame { get { return Mathf.FloorToInt((m_realGameTime + serverTimeLate) * 1f / c_client_tick_interval); } }
		public int gameTime { get { return m_gameTime; } }
		public int realGameTime { get { return m_realGameTime; } }
		/// <summary>
		/// Each read returns the current value and then increments it, so reading this property
		/// moves the sequence forward.
		/// </summary>
		public int snapshotSequence { get { return m_snapshotSequence++; } }
		public int serverFrameLate { get { return m_serverFrameLate; } }
		public int serverTimeLate { get { return m_serverFrameLate * c_client_tick_interval; } }
		public bool gameInitialized { get { return m_gameInit; } }

		#endregion

		// MARK: - public methods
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

				var fightScenePM = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM();
				// Only the tick interval is taken from config here.
				c_client_tick_interval = fightScenePM.battleConf.TickInterval;
				CtiUsercmdGenerator.CreateInstance();
				CtiFrameSync.instance.StartService();
			}
		}

		public void GameUninit()
		{
			if (m_hasGameLast)
			{
				m_hasGameLast = false;
				m_gameInit = false;
				CtiFrameSync.instance.StopService();
				CtiUsercmdGenerator.DestroyInstance();
				CtiFrameSync.DestroyInstance();
			}

		}

		// MARK: - private methods
		public override void Init()
		{
			m_timer.Start();

			// Pipe events are hooked here and unhooked in UnInit, which also ends the battle and
			// closes the pipe.
			m_peer.onEstablishCallback += OnPeerConnected;
			m_peer.onReleaseCallback += OnPeerDisconnected;
			if (m_physics == null)
			{
				m_physics = CtiPhysics.instance();
			}
		}

		public override void UnInit()
		{
			GameUninit();
			Close();
			m_peer.onEstablishCallback -= OnPeerConnected;
			m_peer.onReleaseCallback -= OnPeerDisconnected;
		}

		/// 连接成功回调
		public void OnPeerConnected()
		{
            if (onConnectedCallback != null)
            {
                onConnectedCallback();
            }
		}

		/// 连接断开回调
		public void OnPeerDisconnected()
		{
            if (onDisconnectedCallback != null)
            {
                onDisconnectedCallback();
            }
		}

		public void Tick()
		{
			if(m_hasGameLast)
			{
				{
					// 计算离上一次产生逻辑帧的时间
					int delta = m_timer.UpdateDelta(100);
					m_gameTimeResidual += delta;
					m_realGameTime += delta;


					if (m_physics != null)
					{
						// 没有连接成功，不要处理
						if (!m_peer.IsConnected())
							return;

						// Every frame is simulated here, since no server snapshot frame is
						// skipped; Flush runs once per tick after the loop.
						while (m_gameTimeResidual >= c_client_tick_interval)
						{
							m_gameFrame++;
							m_gameTime += c_client_tick_interval;
							m_gameTimeResidual -= c_client_tick_interval;
							m_realGameTime += m_timer.UpdateDelta(100);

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

						CtiUsercmdGenerator.instance.Flush();
					}
				}
			}
		}

		public void Send(Packet pkt, bool immediate = true, System.Collections.Hashtable args = null)
		{
			if(m_peer != null)
			{
				// Packets are always sent to the dedicated server instance, not to the owner
				// stored by Connect.
				m_peer.Send(CtiDedicateServer.instance, pkt);
			}
		}
	}
}
