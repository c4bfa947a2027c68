/// <summary>
/// Shows a bar that depletes with a trailing layer: the fill jumps to each new value, while on a
/// drop the extra layer eases down to it. SetValue decides between easing and snapping, and
/// UpdateLogic, driven each frame by its owner, moves the easing along. UpdateLogic also steps a
/// fade state machine: StartAppear shows the bar at full alpha, it stays visible for 2 seconds,
/// fades out over 0.3 seconds, then deactivates. Init must run first, because it caches the three
/// renderers.
/// </summary>
public class ActorBar : UnityEngine.MonoBehaviour
{
	private enum EObj
	{
		Fill,
		Extra
	}

	private enum EState
	{
		Appear,
		Hiding,
		Hide
	}

	private const float SmoothTime = 0.3f;

	private const float HideTime = 0.3f;

	private const float VisibleTime = 2f;

	/// <summary>
	/// Last value passed to SetValue, which is the level the extra bar eases toward.
	/// </summary>
	private float tarValue;

	private UnityEngine.SpriteRenderer fillBar;

	private UnityEngine.SpriteRenderer extraBar;

	private UnityEngine.SpriteRenderer bgBar;

	/// <summary>
	/// Working state of Mathf.SmoothDamp, reset to zero whenever the extra bar snaps.
	/// </summary>
	public float dampVelocity;

	public float dampValue;

	public bool isStartDamp;

	private EState state;

	private float curStateTime;

	public void Init()
	{
		GameObjectInventory inventory = base.GetComponent<GameObjectInventory>();
		// Inventory slot 0 is the fill renderer and slot 1 the extra renderer, matching EObj; the
		// background is on this object itself.
		fillBar = inventory.GetComponent<UnityEngine.SpriteRenderer>(0, false);
		extraBar = inventory.GetComponent<UnityEngine.SpriteRenderer>(1, false);
		bgBar = GetComponent<UnityEngine.SpriteRenderer>();
		// Starts hidden, so the bar only shows after StartAppear.
		base.gameObject.SetActive(value: false);
	}

	private void SetBarValue(UnityEngine.SpriteRenderer r, float value)
	{
		// Scaling by value shrinks the sprite about its centre, so shifting it by (value - 1) / 2
		// of its width, with pixel width divided by 100, keeps the left edge fixed: at value 0.5
		// and a 200 px sprite, x becomes -0.5.
		r.transform.localPosition = new UnityEngine.Vector3((value - 1f) / 2f * r.sprite.rect.width / 100f, 0f, r.transform.localPosition.z);
		r.transform.localScale = new UnityEngine.Vector3(value, 1f, 1f);
	}

	public void SetValue(float value)
	{
		SetBarValue(fillBar, value);
		// A drop or equal value on a visible bar leaves the extra bar behind to ease down, for
		// example from 0.8 to 0.5. A rise, or any change while inactive, snaps the extra bar so it
		// never lags upward or while hidden.
		if (value <= tarValue && base.gameObject.activeInHierarchy)
		{
			isStartDamp = true;
		}
		else
		{
			dampVelocity = 0f;
			dampValue = value;
			SetBarValue(extraBar, dampValue);
		}
		tarValue = value;
	}

	public void StartAppear()
	{
		SetAllAlpha(1f);
		state = EState.Appear;
		base.gameObject.SetActive(value: true);
		curStateTime = 0f;
	}

	public void UpdateLogic(float deltaTime)
	{
		if (isStartDamp)
		{
			// Smooth time 0.3; the frame time is left to SmoothDamp's default, not the deltaTime
			// argument.
			dampValue = UnityEngine.Mathf.SmoothDamp(dampValue, tarValue, ref dampVelocity, 0.3f);
			// Snaps within 0.001, because SmoothDamp only approaches the target and would keep
			// easing forever.
			if (UnityEngine.Mathf.Abs(dampValue - tarValue) < 0.001f)
			{
				dampValue = tarValue;
				isStartDamp = false;
			}
			SetBarValue(extraBar, dampValue);
		}
		// The easing above runs even while hidden, so the extra bar still settles.
		if (state == EState.Hide)
		{
			return;
		}
		curStateTime += deltaTime;
		switch (state)
		{
		case EState.Appear:
			if (curStateTime > 2f)
			{
				curStateTime = 0f;
				state = EState.Hiding;
			}
			break;
		case EState.Hiding:
			// Alpha falls linearly from 1 to 0: at 0.15 s into the fade it is 0.5.
			SetAllAlpha((0.3f - curStateTime) / 0.3f);
			if (curStateTime > 0.3f)
			{
				curStateTime = 0f;
				state = EState.Hide;
				base.gameObject.SetActive(value: false);
			}
			break;
		}
	}

	private void SetAllAlpha(float alpha)
	{
		SetAlpha(bgBar, alpha);
		SetAlpha(fillBar, alpha);
		SetAlpha(extraBar, alpha);
	}

	private void SetAlpha(UnityEngine.SpriteRenderer r, float alpha)
	{
		UnityEngine.Color color = r.color;
		color.a = alpha;
		r.color = color;
	}
}
/// <summary>
/// Maintains a floating name label with hit-point and shield bars for a player or, when not an
/// actor, the player's vehicle.
/// </summary>
public class ActorNameBar : UnityEngine.MonoBehaviour
{
	private enum EObj
	{
		NameText,
		HpBar,
		ShieldBar
	}

	private const string resPath = "Exporter/Common/NameBar/ActorName";

	public float scaleCoe = 0.25f;

	private UnityEngine.TextMesh nameText;

	private ActorBar hpBar;

	private ActorBar shieldBar;

	private bool isActor;

	private int playerId;

	private int vehicleId;

	/// <summary>
	/// Loads the label prefab, instantiates it under parent and attaches the component, which then
	/// sets itself up.
	/// </summary>
	public static void CreateTo(UnityEngine.Transform parent, int playerId, bool isActor)
	{
		UnityEngine.GameObject prefab = Singleton<SA.Common.ResourceManager>.instance.GetPrefab("Exporter/Common/NameBar/ActorName", false);
		UnityEngine.GameObject gameObject = UnityEngine.Object.Instantiate(prefab, parent);
		ActorNameBar actorNameBar = gameObject.AddComponent<ActorNameBar>();
		actorNameBar.Init(playerId, isActor);
	}

	private void Init(int playerId, bool isActor)
	{
		this.isActor = isActor;
		this.playerId = playerId;
		GameObjectInventory inventory = GetComponent<GameObjectInventory>();
		nameText = inventory.GetComponent<UnityEngine.TextMesh>(0, false);
		hpBar = inventory.AddComponent<ActorBar>(1);
		hpBar.Init();
		shieldBar = inventory.AddComponent<ActorBar>(2);
		shieldBar.Init();
		// Players outside the host's team get a red name.
		if (!Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers.Contains(playerId))
		{
			nameText.color = UnityEngine.Color.red;
		}
		// When the player has no remote entry, the name stays as in the prefab and vehicleId stays
		// 0.
		if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(playerId, out var value))
		{
			nameText.text = value.nickname;
			vehicleId = value.spawnTitan.uid;
		}
		// Vehicle labels sit higher and at double size and track both hit points and shield; actor
		// labels hide the shield bar and show only hit points.
		if (!isActor)
		{
			base.transform.localPosition = UnityEngine.Vector3.up * 8f;
			base.transform.localScale = UnityEngine.Vector3.one * 2f;
			UpdateTitanHp();
			UpdateTitanShield();
		}
		else
		{
			base.transform.localPosition = UnityEngine.Vector3.up * 2.2f;
			base.transform.localScale = UnityEngine.Vector3.one;
			shieldBar.SetActiveSafely(false);
			UpdateActorHp();
		}
		// Listeners go last so handlers never see uncached bars; OnDestroy removes them.
		RegisterListener();
	}

	private void RegisterListener()
	{
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RegisterListener(EventID.Camera_Update_End, OnCameraUpdateEnd);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22075].BubbleEventHandler += OnHit;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22024].BubbleEventHandler += OnPlayerHpUpdate;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22110].BubbleEventHandler += OnTitanHpUpdate;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22121].BubbleEventHandler += OnTitanShieldUpdate;
	}

	private void RemoveListener()
	{
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RemoveListener(EventID.Camera_Update_End, OnCameraUpdateEnd);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22075].BubbleEventHandler -= OnHit;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22024].BubbleEventHandler -= OnPlayerHpUpdate;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22110].BubbleEventHandler -= OnTitanHpUpdate;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22121].BubbleEventHandler -= OnTitanShieldUpdate;
	}

	private void OnDestroy()
	{
		RemoveListener();
	}

	/// <summary>
	/// Runs after the camera update, so the label faces along the camera's final forward that
	/// frame.
	/// </summary>
	private void OnCameraUpdateEnd()
	{
		if (UnityEngine.Camera.main != null)
		{
			base.transform.forward = UnityEngine.Camera.main.transform.forward;
		}
	}

	private void OnHit(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
	{
		Io.Dranonix.ChijiProtocol.Pb.HitDTO hitDTO = (Io.Dranonix.ChijiProtocol.Pb.HitDTO)bubbleevent.updateObj;
		// Bars flash only when the host player hits this player or vehicle and the target is not a
		// teammate.
		if (hitDTO.Attack == Singleton<Chiji.Game.Player.CtiPlayerManager>.instance.HostPlayerID && (hitDTO.Target == playerId || hitDTO.Target == vehicleId) && !Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers.Contains(hitDTO.Target))
		{
			hpBar.StartAppear();
			if (!isActor)
			{
				shieldBar.StartAppear();
			}
		}
	}

	private void OnPlayerHpUpdate(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
	{
		// The first cursor value carries the id whose data changed; updates for others are
		// ignored.
		if (isActor && bubbleevent.curs[0] == playerId)
		{
			UpdateActorHp();
		}
	}

	private void OnTitanHpUpdate(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
	{
		if (!isActor && bubbleevent.curs[0] == vehicleId)
		{
			UpdateTitanHp();
		}
	}

	private void OnTitanShieldUpdate(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
	{
		if (!isActor && bubbleevent.curs[0] == vehicleId)
		{
			UpdateTitanShield();
		}
	}

	private void UpdateActorHp()
	{
		Chiji.Game.Player.CtiPlayerHandle player = Singleton<Chiji.Game.Player.CtiPlayerManager>.instance.GetPlayer(playerId);
		if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(playerId, out var value) && player != null && player.playerEntity.entityData != null)
		{
			// Ratio of current to maximum: 150 of 300 gives 0.5. Both the remote entry and the
			// entity data must exist, or the bar is left unchanged.
			hpBar.SetValue((float)value.hp / (float)(player.playerEntity.entityData as Chiji.Game.Player.CtiPlayerData).MaxHp);
		}
	}

	private void UpdateTitanHp()
	{
		// Maximum hit points come from static data keyed by the vehicle's rid.
		if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().vehicles.TryGetValue(vehicleId, out var value) && Singleton<Chiji.Game.Data.StaticDataManager>.instance.getTitanInfo(value.rid, out var m))
		{
			hpBar.SetValue((float)value.hp / (float)m.Hp);
		}
	}

	private void UpdateTitanShield()
	{
		if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().vehicles.TryGetValue(vehicleId, out var value) && Singleton<Chiji.Game.Data.StaticDataManager>.instance.getTitanInfo(value.rid, out var m))
		{
			shieldBar.SetValue((float)value.shield / (float)m.Shield);
		}
	}

	/// <summary>
	/// Steps both bars' easing and fading each frame; they have no update of their own.
	/// </summary>
	private void Update()
	{
		hpBar.UpdateLogic(UnityEngine.Time.deltaTime);
		shieldBar.UpdateLogic(UnityEngine.Time.deltaTime);
	}
}
