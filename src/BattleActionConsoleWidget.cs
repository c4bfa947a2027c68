/*
 * Builds the in-battle control panel and routes player input from it. Init takes child objects
 * from a GameObjectInventory by slot index, attaches and initializes sub-widgets, and binds
 * pointer events to handlers. Those handlers either call the InputHandler singleton or broadcast
 * through the EventManager. RegisterListener and RemoveListener subscribe and unsubscribe the same
 * four auto-run and eye-joystick events as a pair. Jump clicks are throttled by a timer advanced
 * in Update, and door clicks by a real-time stamp.
 */
using Chiji;
public class BattleActionConsoleWidget : Chiji.Gameplay.UI.UIComponent
{
	/// <summary>
	/// The ordinal of each entry is the inventory slot index used in Init, from ScopeBtn = 0 to
	/// AimBtn = 25. Init passes the numbers as literals, so reordering or inserting entries here
	/// does not change which slot Init reads.
	/// </summary>
	private enum EWidget
	{
		ScopeBtn,
		GrenadeBtn,
		JumpBtn,
		ReloadBtn,
		CrouchBtn,
		GrovelBtn,
		StandBtn,
		StandBtn2,
		ShootBtn,
		CancelBtn,
		WeaponsRoot,
		RunToggle,
		EyeBtn,
		EyeJoystick,
		AlarmBtn,
		FleeBtn,
		FollowBtn,
		SupplyWidget,
		DoorBtn,
		PickRoot,
		PackBtn,
		AidBtn,
		DriveBtn,
		GetOnBtn,
		SkillBtn,
		AimBtn
	}

	private const float jumpInterval = 1f;

	private MultiToggle runToggle;

	/// <summary>
	/// Seconds counted since the last accepted jump. It only advances while isJumpCanClick is
	/// false.
	/// </summary>
	private float jumpTime;

	/// <summary>
	/// Defaults to false, so a jump is accepted only after Update has run for more than one second
	/// after the widget starts.
	/// </summary>
	private bool isJumpCanClick;

	/// <summary>
	/// Real-time stamp before which door clicks are ignored. It starts at 0, so the first click
	/// always passes.
	/// </summary>
	private float mfPrevDoorBtnTime;

	protected override bool Init()
	{
		GameObjectInventory inventory = GetComponent<GameObjectInventory>();
		UnityEngine.GameObject gO = inventory.Get(0);
		UnityEngine.GameObject gO2 = inventory.Get(25);
		GrenadeBtn grenadeBtn = inventory.AddComponent<GrenadeBtn>(1);
		grenadeBtn.Initialize(m_window);
		UnityEngine.GameObject gO3 = inventory.Get(2);
		BattleReloadBtn battleReloadBtn = inventory.AddComponent<BattleReloadBtn>(3);
		battleReloadBtn.Initialize(m_window);
		UnityEngine.GameObject gO4 = inventory.Get(4);
		UnityEngine.GameObject gO5 = inventory.Get(5);
		UnityEngine.GameObject gO6 = inventory.Get(6);
		UnityEngine.GameObject gO7 = inventory.Get(7);
		UnityEngine.GameObject gO8 = inventory.Get(8);
		UnityEngine.GameObject gO9 = inventory.Get(9);
		BattleWeaponsWidget battleWeaponsWidget = inventory.AddComponent<BattleWeaponsWidget>(10);
		battleWeaponsWidget.Initialize(m_window);
		// The weapons widget is bound to the host player when the panel is built, not on each use.
		battleWeaponsWidget.SetPlayer(Singleton<Chiji.Game.Player.CtiPlayerManager>.instance.HostPlayer);
		runToggle = inventory.AddComponent<MultiToggle>(11);
		if (runToggle != null)
		{
			runToggle.Initialize(m_window);
			// The toggle starts at 0 (off) before the listener is attached, so this assignment
			// cannot reach OnRunToggleChanged through that listener.
			runToggle.Value = 0;
			runToggle.RegisterListener(OnRunToggleChanged);
		}
		UnityEngine.GameObject gO10 = inventory.Get(12);
		// The eye joystick is created only when the EyeBtn object exists, and it uses that object
		// as its touch trigger.
		if (gO10 != null)
		{
			Chiji.Gameplay.UI.Joystick joystick = inventory.AddComponent<Chiji.Gameplay.UI.Joystick>(13);
			joystick.Initialize(m_window, Chiji.Gameplay.UI.EJoystickType.Eye, false);
			joystick.RegisterTrigger(gO10, -1);
		}
		// Slots 15, 16 and 14 become Flee, Follow and Alarm signal buttons. Each one is
		// initialized only when AddComponent returns a non-null component.
		TeamSignalBtn teamSignalBtn = inventory.AddComponent<TeamSignalBtn>(15);
		if (teamSignalBtn != null)
		{
			teamSignalBtn.Initialize(m_window, ESignalBtnType.Flee);
		}
		TeamSignalBtn teamSignalBtn2 = inventory.AddComponent<TeamSignalBtn>(16);
		if (teamSignalBtn2 != null)
		{
			teamSignalBtn2.Initialize(m_window, ESignalBtnType.Follow);
		}
		TeamSignalBtn teamSignalBtn3 = inventory.AddComponent<TeamSignalBtn>(14);
		if (teamSignalBtn3 != null)
		{
			teamSignalBtn3.Initialize(m_window, ESignalBtnType.Alarm);
		}
		QuickSupplyWidget component = inventory.AddComponent<QuickSupplyWidget>(17);
		component.InitializeSafely(m_window);
		UnityEngine.GameObject gO11 = inventory.Get(18);
		PickItemWidget component2 = inventory.AddComponent<PickItemWidget>(19);
		component2.InitializeSafely(m_window);
		BattlePackBtn component3 = inventory.AddComponent<BattlePackBtn>(20);
		component3.InitializeSafely(m_window);
		BattleSkillBtn component4 = inventory.AddComponent<BattleSkillBtn>(24);
		component4.InitializeSafely(m_window);
		UnityEngine.GameObject gO12 = inventory.Get(21);
		UnityEngine.GameObject gO13 = inventory.Get(22);
		UnityEngine.GameObject gO14 = inventory.Get(23);
		// Both stand buttons (slots 6 and 7) share OnStandBtnClick.
		Chiji.Gameplay.UI.UIEventListener.Get(gO).SetEvent(Chiji.Gameplay.UI.UIEventType.PointerClick, OnScopeBtnClick);
		Chiji.Gameplay.UI.UIEventListener.Get(gO2).SetEventSafely(Chiji.Gameplay.UI.UIEventType.PointerClick, OnAimBtnClick);
		Chiji.Gameplay.UI.UIEventListener.Get(gO3).SetEvent(Chiji.Gameplay.UI.UIEventType.PointerClick, OnJumpBtnClick);
		Chiji.Gameplay.UI.UIEventListener.Get(gO4).SetEventSafely(Chiji.Gameplay.UI.UIEventType.PointerClick, OnCrouchBtnClick);
		Chiji.Gameplay.UI.UIEventListener.Get(gO5).SetEventSafely(Chiji.Gameplay.UI.UIEventType.PointerClick, OnGrovelBtnClick);
		Chiji.Gameplay.UI.UIEventListener.Get(gO6).SetEventSafely(Chiji.Gameplay.UI.UIEventType.PointerClick, OnStandBtnClick);
		Chiji.Gameplay.UI.UIEventListener.Get(gO7).SetEventSafely(Chiji.Gameplay.UI.UIEventType.PointerClick, OnStandBtnClick);
		// Shooting is a held state: pointer down sets IsShoot to true and pointer up clears it, so
		// fire lasts as long as the button is pressed.
		Chiji.Gameplay.UI.UIEventListener.Get(gO8).SetEvent(Chiji.Gameplay.UI.UIEventType.PointerDown, OnShootBtnDown);
		Chiji.Gameplay.UI.UIEventListener.Get(gO8).SetEvent(Chiji.Gameplay.UI.UIEventType.PointerUp, OnShootBtnUp);
		Chiji.Gameplay.UI.UIEventListener.Get(gO9).SetEvent(Chiji.Gameplay.UI.UIEventType.PointerClick, OnCancleBtnClick);
		Chiji.Gameplay.UI.UIEventListener.Get(gO11).SetEvent(Chiji.Gameplay.UI.UIEventType.PointerClick, OnDoorBtnClick);
		Chiji.Gameplay.UI.UIEventListener.Get(gO12).SetEvent(Chiji.Gameplay.UI.UIEventType.PointerClick, OnAidBtnClick);
		Chiji.Gameplay.UI.UIEventListener.Get(gO13).SetEvent(Chiji.Gameplay.UI.UIEventType.PointerClick, OnDriveBtnClicked);
		Chiji.Gameplay.UI.UIEventListener.Get(gO14).SetEvent(Chiji.Gameplay.UI.UIEventType.PointerClick, OnGetOnBtnClicked);
		return base.Init();
	}

	protected override void RegisterListener()
	{
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RegisterListener(EventID.Battle_Start_AutoRun, OnAutoRunStarted);
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RegisterListener(EventID.Battle_Stop_AutoRun, OnAutoRunStopped);
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RegisterListener<Chiji.Gameplay.UI.JoystickContext>(EventID.Joystick_Eye_DragUpdate, OnEyeDragUpdate);
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RegisterListener<Chiji.Gameplay.UI.JoystickContext>(EventID.Joystick_Eye_StateChanged, OnEyeStateChanged);
		base.RegisterListener();
	}

	protected override void RemoveListener()
	{
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RemoveListener(EventID.Battle_Start_AutoRun, OnAutoRunStarted);
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RemoveListener(EventID.Battle_Stop_AutoRun, OnAutoRunStopped);
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RemoveListener<Chiji.Gameplay.UI.JoystickContext>(EventID.Joystick_Eye_DragUpdate, OnEyeDragUpdate);
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RemoveListener<Chiji.Gameplay.UI.JoystickContext>(EventID.Joystick_Eye_StateChanged, OnEyeStateChanged);
		base.RemoveListener();
	}

	private void OnScopeBtnClick(Chiji.Gameplay.UI.UIEvent e)
	{
		// The physical scope is toggled from the host entity's current state. Opening it also
		// clears the aim state, so the two never stay on together. Example: if IsOpenScope is
		// false, Phy is set to true and Aim to false. If it is true, only Phy is set to false.
		if (Chiji.Util.CtiUtility.IsHostPlayerValid())
		{
			bool isOpenScope = Singleton<Chiji.Game.Player.CtiPlayerManager>.instance.HostPlayer.playerEntity.entityHandler.IsOpenScope;
			Singleton<InputHandler>.instance.SetScopeState(Chiji.Game.Entity.EEntityScopeState.e_EntityScopeSt_Phy, !isOpenScope);
			if (!isOpenScope)
			{
				Singleton<InputHandler>.instance.SetScopeState(Chiji.Game.Entity.EEntityScopeState.e_EntityScopeSt_Aim, false);
			}
		}
	}

	private void OnAimBtnClick(Chiji.Gameplay.UI.UIEvent e)
	{
		// Mirror of OnScopeBtnClick: turning aim on also turns the physical scope off.
		if (Chiji.Util.CtiUtility.IsHostPlayerValid())
		{
			bool isAiming = Singleton<Chiji.Game.Player.CtiPlayerManager>.instance.HostPlayer.playerEntity.entityHandler.IsAiming;
			Singleton<InputHandler>.instance.SetScopeState(Chiji.Game.Entity.EEntityScopeState.e_EntityScopeSt_Aim, !isAiming);
			if (!isAiming)
			{
				Singleton<InputHandler>.instance.SetScopeState(Chiji.Game.Entity.EEntityScopeState.e_EntityScopeSt_Phy, false);
			}
		}
	}

	private void OnJumpBtnClick(Chiji.Gameplay.UI.UIEvent e)
	{
		// The click is dropped while the gate is closed. Each accepted jump closes the gate until
		// Update reopens it.
		if (isJumpCanClick)
		{
			Singleton<InputHandler>.instance.Jump();
			isJumpCanClick = false;
		}
	}

	private void OnCrouchBtnClick(Chiji.Gameplay.UI.UIEvent e)
	{
		Singleton<InputHandler>.instance.Crouch();
	}

	private void OnGrovelBtnClick(Chiji.Gameplay.UI.UIEvent e)
	{
		Singleton<InputHandler>.instance.Grovel();
	}

	private void OnStandBtnClick(Chiji.Gameplay.UI.UIEvent e)
	{
		Singleton<InputHandler>.instance.Stand();
	}

	private void OnShootBtnDown(Chiji.Gameplay.UI.UIEvent e)
	{
		Singleton<InputHandler>.instance.IsShoot = true;
	}

	private void OnShootBtnUp(Chiji.Gameplay.UI.UIEvent e)
	{
		Singleton<InputHandler>.instance.IsShoot = false;
	}

	private void OnCancleBtnClick(Chiji.Gameplay.UI.UIEvent e)
	{
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.BroadCast(EventID.Battle_CancelBtn_Clicked);
	}

	private void OnDoorBtnClick(Chiji.Gameplay.UI.UIEvent e)
	{
		// The click is accepted only after the stored stamp has passed. Example: a click at
		// realtime 10.0 broadcasts and sets the stamp to 11.0, and clicks up to 11.0 are ignored.
		if (mfPrevDoorBtnTime < UnityEngine.Time.realtimeSinceStartup)
		{
			Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.BroadCast(EventID.HostActor_HandleDoor, 0);
			mfPrevDoorBtnTime = UnityEngine.Time.realtimeSinceStartup + 1f;
		}
	}

	private void OnAidBtnClick(Chiji.Gameplay.UI.UIEvent e)
	{
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.BroadCast(EventID.HostActor_HandleAid, 0);
	}

	private void OnAutoRunStarted()
	{
		// When the toggle exists, its Value is set. Without it, the handler is called directly
		// with the off and on values so the broadcast still happens.
		if (runToggle != null)
		{
			runToggle.Value = true.ToInt();
		}
		else
		{
			OnRunToggleChanged(false.ToInt(), true.ToInt());
		}
	}

	private void OnAutoRunStopped()
	{
		// The stop case mirrors OnAutoRunStarted, with the previous and current values swapped.
		if (runToggle != null)
		{
			runToggle.Value = false.ToInt();
		}
		else
		{
			OnRunToggleChanged(true.ToInt(), false.ToInt());
		}
	}

	private void OnRunToggleChanged(int pre, int cur)
	{
		// The new run state is broadcast on every change. When running turns on for a valid host
		// player, aiming is stopped as well.
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.BroadCast(EventID.Battle_RunToggle_Update, cur.ToBool());
		if (Chiji.Util.CtiUtility.IsHostPlayerValid() && cur.ToBool())
		{
			Singleton<InputHandler>.instance.StopAim();
		}
	}

	private void OnEyeDragUpdate(Chiji.Gameplay.UI.JoystickContext context)
	{
		// The vertical drag is negated before it reaches the camera, while the horizontal drag
		// passes through unchanged.
		Singleton<CameraSystem>.instance.battleCamera.InputExtra(context.delta.x, 0f - context.delta.y);
	}

	private void OnEyeStateChanged(Chiji.Gameplay.UI.JoystickContext context)
	{
		// Extra camera control is active only while the joystick reports Down, and any other state
		// turns it off.
		Singleton<CameraSystem>.instance.battleCamera.IsControllingExtra(context.state == EInputState.Down);
	}

	private void OnDriveBtnClicked(Chiji.Gameplay.UI.UIEvent e)
	{
		Singleton<InputHandler>.instance.Drive(0);
	}

	private void OnGetOnBtnClicked(Chiji.Gameplay.UI.UIEvent e)
	{
		Singleton<InputHandler>.instance.GetOn(0);
	}

	private void Update()
	{
		// Once the jump gate closes, frame time builds up until it passes 1 second. Then the gate
		// reopens and the counter resets. Example: at 60 fps about 61 frames pass, since 60 frames
		// add up to exactly 1.0, which is not greater than 1.
		if (!isJumpCanClick)
		{
			jumpTime += UnityEngine.Time.deltaTime;
			if (jumpTime > 1f)
			{
				isJumpCanClick = true;
				jumpTime = 0f;
			}
		}
	}
}
