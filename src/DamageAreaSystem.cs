/*
 * Keeps four circles in step with the fight scene proxy model and broadcasts them to listeners:
 * the safe zone, the outer circle the poison starts from, the shrinking poison edge, and a bomb
 * zone. Proxy-model events and two local events feed the Refresh methods. These rebuild the
 * circles from server data plus static fight-scene config, or from an AreaShapeEx, and reset the
 * shrink clock. A start flag or sync event then starts the stopwatch, and Update moves the poison
 * circle from the outer circle toward the safe circle each frame until it arrives. Init must run
 * before Update or any event, since it creates the circles the properties return.
 */
using Chiji.cache.proxy_model;
using Chiji.Game.Data;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.Gameplay;
using Chiji.Util;
using Io.Dranonix.ChijiProtocol.Pb;
using io.dranonix.chiji.fbs;
using System;
using UnityEngine;

public class DamageAreaSystem
{
	/// <summary>
	/// Slots are fixed by the properties below: 0 safe, 1 pre-safe, 2 poison, 3 bomb; entries stay
	/// null until Init fills them.
	/// </summary>
	private AreaCircle[] circles = new AreaCircle[4];

	/// <summary>
	/// True while Update should animate the poison circle; set by the start flag or a sync, cleared
	/// when a step is loaded or the shrink completes.
	/// </summary>
	private bool isStartShrink;

	/// <summary>
	/// Seconds a full shrink takes, from the pre-safe radius down to the safe radius at the
	/// configured speed.
	/// </summary>
	private float targetTime;

	private float progress;

	/// <summary>
	/// Seconds left before the shrink begins, sent with the start-flag event while the zone is
	/// still waiting.
	/// </summary>
	private float intervalTime;

	/// <summary>
	/// Seconds of shrink the server had already run when the stopwatch was last reset; Update adds
	/// local stopwatch time to it.
	/// </summary>
	private float serverElpasedTime;

	private CtiStopWatch m_timer;

	public AreaCircle SafeAreaCircle
	{
		get
		{
			return this.circles[0];
		}
	}

	public AreaCircle PreSafeAreaCircle
	{
		get
		{
			return this.circles[1];
		}
	}

	public AreaCircle PoisonAreaCircle
	{
		get
		{
			return this.circles[2];
		}
	}

	public AreaCircle BombAreaCircle
	{
		get
		{
			return this.circles[3];
		}
	}

	public void Init()
	{
		this.intervalTime = 0f;
		for (int i = 0; i < this.circles.Length; i++)
		{
			this.circles[i] = new AreaCircle();
		}
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22063].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnRecvSafeAreaStep);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22062].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnRecvSafeAreaStart);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22077].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnRecvBombAreaStep);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22078].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnRecvBombAreaEvent);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22064].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnRecvSafeAreaSync);
		Singleton<EventManager>.instance.RegisterListener(EventID.AreaCircle_RequestUpdate, new Action(this.OnAreaCircleRequestUpdate));
		Singleton<EventManager>.instance.RegisterListener<CtiDamageArea.AreaShapeEx>(EventID.AreaCircle_UpdateFromAreaShapeEx, new Action<CtiDamageArea.AreaShapeEx>(this.RefreshPoisonStepFromAreamEx));
		// Reads the step already stored in the proxy model, so the circles are correct even if the
		// step event arrived before Init.
		this.RefreshPoisonStep();
	}

	public void Uninit()
	{
		this.isStartShrink = false;
		// These detach with new but equal delegates; removal matches by target and method, so they
		// remove the handlers attached in Init.
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22063].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnRecvSafeAreaStep);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22062].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnRecvSafeAreaStart);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22077].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnRecvBombAreaStep);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22078].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnRecvBombAreaEvent);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22064].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnRecvSafeAreaSync);
		Singleton<EventManager>.instance.RemoveListener(EventID.AreaCircle_RequestUpdate, new Action(this.OnAreaCircleRequestUpdate));
		Singleton<EventManager>.instance.RemoveListener<CtiDamageArea.AreaShapeEx>(EventID.AreaCircle_UpdateFromAreaShapeEx, new Action<CtiDamageArea.AreaShapeEx>(this.RefreshPoisonStepFromAreamEx));
	}

	private void OnRecvSafeAreaStart(ProxyModelUpdateEvent bubbleevent)
	{
		this.RefreshPoisonStartFlag();
	}

	private void OnRecvSafeAreaStep(ProxyModelUpdateEvent bubbleEvent)
	{
		this.RefreshPoisonStep();
	}

	private void OnAreaCircleRequestUpdate()
	{
		this.RefreshPoisonStep();
		this.RefreshPoisonStartFlag();
	}

	private void OnRecvBombAreaStep(ProxyModelUpdateEvent bubbleEvent)
	{
		this.RefreshBombStep();
	}

	private void OnRecvBombAreaEvent(ProxyModelUpdateEvent bubbleEvent)
	{
		this.RefreshBombStep();
	}

	/// <summary>
	/// The bomb center comes from the server, but the radius is always the configured
	/// BombZoneRadius; both the step and the event message end here.
	/// </summary>
	private void RefreshBombStep()
	{
		FightScenePM fightScenePM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
		BombZoneDTO bombZoneStep = fightScenePM.bombZoneStep;
		this.BombAreaCircle.position = new Vector2(bombZoneStep.BombZoneCenterX, bombZoneStep.BombZoneCenterY);
		this.BombAreaCircle.radius = Singleton<StaticDataManager>.instance.GetFightSceneConfig().BombZoneRadius;
		Singleton<EventManager>.instance.BroadCast<AreaCircle>(EventID.AreaCircle_Bomb_Update, this.BombAreaCircle);
	}

	private void RefreshPoisonStartFlag()
	{
		FightScenePM fightScenePM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
		this.isStartShrink = fightScenePM.safeZoneShrinkStart;
		// When the server reports the shrink has begun, the stopwatch runs and listeners get the
		// full shrink duration; otherwise they get the remaining wait, and nothing is sent once
		// that wait is zero or negative.
		if (this.isStartShrink)
		{
			this.m_timer.Start();
			Singleton<EventManager>.instance.BroadCast<bool, float>(EventID.AreaCircle_Poison_StartFlagUpdate, this.isStartShrink, this.targetTime);
		}
		else if (this.intervalTime > 0f)
		{
			Singleton<EventManager>.instance.BroadCast<bool, float>(EventID.AreaCircle_Poison_StartFlagUpdate, this.isStartShrink, this.intervalTime);
		}
	}

	private void RefreshPoisonStepFromAreamEx(CtiDamageArea.AreaShapeEx shape)
	{
		// The 3D x and z of the shape map to the circle's 2D x and y.
		this.SafeAreaCircle.position = new Vector2(shape.safeCenter.x, shape.safeCenter.z);
		this.SafeAreaCircle.radius = shape.safeRadius;
		this.PreSafeAreaCircle.position = new Vector2(shape.poisonCenter.x, shape.poisonCenter.z);
		this.PreSafeAreaCircle.radius = shape.poisonRadius;
		this.PoisonAreaCircle.position = this.PreSafeAreaCircle.position;
		this.PoisonAreaCircle.radius = this.PreSafeAreaCircle.radius;
		// A shape from this event carries no wait, so the remaining interval is reported as zero.
		this.intervalTime = 0f;
		this.targetTime = (shape.poisonRadius - shape.safeRadius) / shape.speed;
		this.PoisonAreaCircle.Lerp(this.PreSafeAreaCircle, this.SafeAreaCircle, shape.serverElapsedTime / this.targetTime);
		Singleton<EventManager>.instance.BroadCast<AreaCircle, AreaCircle, AreaCircle>(EventID.AreaCircle_Poison_Update, this.PoisonAreaCircle, this.SafeAreaCircle, this.PreSafeAreaCircle);
		Singleton<EventManager>.instance.BroadCast<Vector2>(EventID.BattleMap_SafeSignal_Draw, new Vector2(this.SafeAreaCircle.position.x / GlobalDefine.SceneLandSize.x, this.SafeAreaCircle.position.y / GlobalDefine.SceneLandSize.y));
		this.isStartShrink = false;
		this.serverElpasedTime = shape.serverElapsedTime;
		this.m_timer.Reset();
		Singleton<EventManager>.instance.BroadCast<bool, float>(EventID.AreaCircle_Poison_StartFlagUpdate, this.isStartShrink, this.intervalTime);
	}

	private void RefreshPoisonStep()
	{
		FightScenePM fightScenePM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
		SafeZoneStepDTO safeZoneStep = fightScenePM.safeZoneStep;
		// Step 0 means no zone yet: listeners are told to reset and the circles keep whatever they
		// held.
		if (safeZoneStep.SafeZoneStep == 0)
		{
			Singleton<EventManager>.instance.BroadCast(EventID.AreaCircle_Poison_Init);
			return;
		}
		// Steps count from 1 while config entries count from 0, so step 3 reads entry 2; with no
		// entry the method does nothing.
		int num = safeZoneStep.SafeZoneStep - 1;
		SafeZone? safeZone = Singleton<StaticDataManager>.instance.GetFightSceneConfig().SafeZone(num);
		if (safeZone != null)
		{
			this.SafeAreaCircle.position = new Vector2(safeZoneStep.SafeZoneCenterX, safeZoneStep.SafeZoneCenterY);
			this.SafeAreaCircle.radius = safeZone.Value.Radius;
			this.PreSafeAreaCircle.position = new Vector2(safeZoneStep.PoisonZoneCenterX, safeZoneStep.PoisonZoneCenterY);
			this.PreSafeAreaCircle.radius = safeZone.Value.PoisonRadius;
			this.PoisonAreaCircle.position = this.PreSafeAreaCircle.position;
			this.PoisonAreaCircle.radius = this.PreSafeAreaCircle.radius;
			// Remaining wait: for IntervalTime 60 and WaitElapsedTime 45, 15 seconds are left
			// before shrinking.
			this.intervalTime = safeZone.Value.IntervalTime - safeZoneStep.WaitElapsedTime;
			// For PoisonRadius 800, Radius 400 and PoisonSpeed 20, the shrink takes (800 - 400) /
			// 20 = 20 seconds.
			this.targetTime = (safeZone.Value.PoisonRadius - safeZone.Value.Radius) / safeZone.Value.PoisonSpeed;
			// Places the poison edge at the server's progress; TickTime 5 of that 20 gives a
			// fraction of 0.25.
			this.PoisonAreaCircle.Lerp(this.PreSafeAreaCircle, this.SafeAreaCircle, safeZoneStep.TickTime / this.targetTime);
			Singleton<EventManager>.instance.BroadCast<AreaCircle, AreaCircle, AreaCircle>(EventID.AreaCircle_Poison_Update, this.PoisonAreaCircle, this.SafeAreaCircle, this.PreSafeAreaCircle);
			// The map signal gives the safe center as a fraction of the land size; x 1000 on land
			// 4000 wide gives 0.25.
			Singleton<EventManager>.instance.BroadCast<Vector2>(EventID.BattleMap_SafeSignal_Draw, new Vector2(this.SafeAreaCircle.position.x / GlobalDefine.SceneLandSize.x, this.SafeAreaCircle.position.y / GlobalDefine.SceneLandSize.y));
			// Loading a step stops any running shrink and resets the stopwatch; the shrink resumes
			// only after a start flag or sync event.
			this.isStartShrink = false;
			this.serverElpasedTime = safeZoneStep.TickTime;
			this.m_timer.Reset();
			Singleton<EventManager>.instance.BroadCast<bool, float>(EventID.AreaCircle_Poison_StartFlagUpdate, this.isStartShrink, this.intervalTime);
		}
	}

	public void Update(float deltaTime)
	{
		if (this.isStartShrink)
		{
			// Progress combines server time with local stopwatch time, the stopwatch read as
			// milliseconds. For example, 5 s from the server plus 3000 ms locally over a 20 s
			// shrink gives 0.4, clamped into 0..1.
			float num = Mathf.Clamp01((this.m_timer.ElapsedTime() / 1000f + this.serverElpasedTime) / this.targetTime);
			this.PoisonAreaCircle.Lerp(this.PreSafeAreaCircle, this.SafeAreaCircle, num);
			if (num >= 1f)
			{
				// On completion the poison circle is set exactly to the safe circle and the
				// stopwatch stops, so later frames do no work.
				this.PoisonAreaCircle.Copy(this.SafeAreaCircle);
				this.isStartShrink = false;
				this.m_timer.Stop();
			}
		}
	}

	private void OnRecvSafeAreaSync(ProxyModelUpdateEvent bubbleEvent)
	{
		SafeZoneSyncDTO safeZoneSync = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().safeZoneSync;
		// A step of -1 or below means no sync data and is ignored.
		if (safeZoneSync.SafeZoneStep > -1)
		{
			int safeZoneStep = safeZoneSync.SafeZoneStep;
			SafeZone? safeZone = Singleton<StaticDataManager>.instance.GetFightSceneConfig().SafeZone(safeZoneStep - 1);
			int safeZoneStep2 = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().safeZoneStep.SafeZoneStep;
			// The sync is accepted only when the step it names has a config entry and matches the
			// step already loaded; otherwise it is logged and dropped.
			if (safeZone == null || safeZoneStep != safeZoneStep2)
			{
				global::UnityEngine.Debug.LogError("DamageAreaSystem SafeZoneSync step.");
			}
			else
			{
				// Restarts the clock from the server's elapsed time so Update resumes the shrink
				// at that point.
				this.serverElpasedTime = safeZoneSync.ElapsedTime;
				this.m_timer.Reset();
				this.m_timer.Start();
				this.isStartShrink = true;
			}
		}
	}
}
