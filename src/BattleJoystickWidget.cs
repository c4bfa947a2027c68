/*
 * Connects the battle screen's on-screen joysticks to camera, shooting and auto-run behaviour.
 * Init creates the move, camera, shoot and optional titan-shoot joysticks and the auto-run widget
 * from fixed inventory slots, and keeps them in fields. After that, the code here never calls the
 * joysticks directly. It reacts to joystick events broadcast through the EventManager singleton,
 * turning drag deltas into camera input and shoot presses into InputHandler.IsShoot or a
 * thrown-path preview and shot. Actor death or a titan drive change for the host player
 * force-releases every joystick so no press stays held.
 */
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.Game.Weapon;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Util;
using UnityEngine;

public class BattleJoystickWidget : UIComponent
{
	/// <summary>
	/// Inventory indices follow the EWidget order: 0 is MoveTouchArea, 2 CameraTouchArea, 4
	/// ShootJoystick, 5 AutoRunWidget, 6 TitanShootJoystick. Only the move and camera joysticks get
	/// their touch area registered as a trigger. base.Init() runs last, so the fields are set
	/// before any base-class setup.
	/// </summary>
	protected override bool Init()
	{
		GameObjectInventory component = base.GetComponent<GameObjectInventory>();
		GameObject gameObject = component.Get(0);
		this.moveJoystick = component.AddComponent<Joystick>(0);
		this.moveJoystick.Initialize(this.m_window, EJoystickType.Move, false);
		this.moveJoystick.RegisterTrigger(gameObject, -1);
		GameObject gameObject2 = component.Get(2);
		this.cameraJoystick = component.AddComponent<Joystick>(2);
		this.cameraJoystick.Initialize(this.m_window, EJoystickType.Camera, false);
		this.cameraJoystick.RegisterTrigger(gameObject2, -1);
		this.shootJoystick = component.AddComponent<Joystick>(4);
		this.shootJoystick.Initialize(this.m_window, EJoystickType.Shoot, true);
		// The titan-shoot slot may yield null, so every later use of this field is null-checked.
		this.titanShootJoystick = component.AddComponent<Joystick>(6);
		if (this.titanShootJoystick != null)
		{
			this.titanShootJoystick.Initialize(this.m_window, EJoystickType.TitanShoot, true);
		}
		this.autoRunWidget = component.AddComponent<AutoRunWidget>(5);
		this.autoRunWidget.InitializeSafely(this.m_window);
		return base.Init();
	}

	/// <summary>
	/// Drags on the titan-shoot joystick go to OnCameraDragUpdate, so that stick turns the camera
	/// like the camera stick does. Only its state change has its own handler.
	/// </summary>
	protected override void RegisterListener()
	{
		Singleton<EventManager>.instance.RegisterListener<int>(EventID.Actor_Dead, new System.Action<int>(this.OnActorDead));
		Singleton<EventManager>.instance.RegisterListener<int, int, bool>(EventID.Actor_Titan_DriveState_Update, new System.Action<int, int, bool>(this.OnTitanDriveStateUpdate));
		Singleton<EventManager>.instance.RegisterListener<bool>(EventID.Battle_Abort_AutoRun, new System.Action<bool>(this.OnAutoRunAborted));
		Singleton<EventManager>.instance.RegisterListener(EventID.Battle_CancelBtn_Clicked, new System.Action(this.OnCancelBtnClicked));
		Singleton<EventManager>.instance.RegisterListener<JoystickContext>(EventID.Joystick_Move_DragUpdate, new System.Action<JoystickContext>(this.OnMoveDragUpdate));
		Singleton<EventManager>.instance.RegisterListener<JoystickContext>(EventID.Joystick_Camera_DragUpdate, new System.Action<JoystickContext>(this.OnCameraDragUpdate));
		Singleton<EventManager>.instance.RegisterListener<JoystickContext>(EventID.Joystick_Camera_StateChanged, new System.Action<JoystickContext>(this.OnCameraStateChanged));
		Singleton<EventManager>.instance.RegisterListener<JoystickContext>(EventID.Joystick_Watch_DragUpdate, new System.Action<JoystickContext>(this.OnWatchDragUpdate));
		Singleton<EventManager>.instance.RegisterListener<JoystickContext>(EventID.Joystick_Shoot_DragUpdate, new System.Action<JoystickContext>(this.OnShootDragUpdate));
		Singleton<EventManager>.instance.RegisterListener<JoystickContext>(EventID.Joystick_Shoot_StateChanged, new System.Action<JoystickContext>(this.OnShootStateChanged));
		Singleton<EventManager>.instance.RegisterListener<JoystickContext>(EventID.Joystick_TitanShoot_DragUpdate, new System.Action<JoystickContext>(this.OnCameraDragUpdate));
		Singleton<EventManager>.instance.RegisterListener<JoystickContext>(EventID.Joystick_TitanShoot_StateChanged, new System.Action<JoystickContext>(this.OnTitanShootStateChanged));
		base.RegisterListener();
	}

	/// <summary>
	/// Each registration has a matching removal with the same event ID, type arguments and handler.
	/// Adding a listener in one method without the other leaves the two out of step.
	/// </summary>
	protected override void RemoveListener()
	{
		Singleton<EventManager>.instance.RemoveListener<int>(EventID.Actor_Dead, new System.Action<int>(this.OnActorDead));
		Singleton<EventManager>.instance.RemoveListener<int, int, bool>(EventID.Actor_Titan_DriveState_Update, new System.Action<int, int, bool>(this.OnTitanDriveStateUpdate));
		Singleton<EventManager>.instance.RemoveListener<bool>(EventID.Battle_Abort_AutoRun, new System.Action<bool>(this.OnAutoRunAborted));
		Singleton<EventManager>.instance.RemoveListener(EventID.Battle_CancelBtn_Clicked, new System.Action(this.OnCancelBtnClicked));
		Singleton<EventManager>.instance.RemoveListener<JoystickContext>(EventID.Joystick_Move_DragUpdate, new System.Action<JoystickContext>(this.OnMoveDragUpdate));
		Singleton<EventManager>.instance.RemoveListener<JoystickContext>(EventID.Joystick_Camera_DragUpdate, new System.Action<JoystickContext>(this.OnCameraDragUpdate));
		Singleton<EventManager>.instance.RemoveListener<JoystickContext>(EventID.Joystick_Camera_StateChanged, new System.Action<JoystickContext>(this.OnCameraStateChanged));
		Singleton<EventManager>.instance.RemoveListener<JoystickContext>(EventID.Joystick_Watch_DragUpdate, new System.Action<JoystickContext>(this.OnWatchDragUpdate));
		Singleton<EventManager>.instance.RemoveListener<JoystickContext>(EventID.Joystick_Shoot_DragUpdate, new System.Action<JoystickContext>(this.OnShootDragUpdate));
		Singleton<EventManager>.instance.RemoveListener<JoystickContext>(EventID.Joystick_Shoot_StateChanged, new System.Action<JoystickContext>(this.OnShootStateChanged));
		Singleton<EventManager>.instance.RemoveListener<JoystickContext>(EventID.Joystick_TitanShoot_DragUpdate, new System.Action<JoystickContext>(this.OnCameraDragUpdate));
		Singleton<EventManager>.instance.RemoveListener<JoystickContext>(EventID.Joystick_TitanShoot_StateChanged, new System.Action<JoystickContext>(this.OnTitanShootStateChanged));
		base.RemoveListener();
	}

	/// <summary>
	/// The event's titan ID and flag are ignored. Any drive-state change for the host player
	/// releases all joysticks through TryUp(null, true), and events for other players do nothing.
	/// </summary>
	private void OnTitanDriveStateUpdate(int playerId, int titanId, bool flag)
	{
		if (playerId == Singleton<CtiPlayerManager>.instance.HostPlayerID)
		{
			this.shootJoystick.TryUp(null, true);
			this.moveJoystick.TryUp(null, true);
			this.cameraJoystick.TryUp(null, true);
			if (this.titanShootJoystick != null)
			{
				this.titanShootJoystick.TryUp(null, true);
			}
		}
	}

	/// <summary>
	/// Same release as for a drive change, but triggered when the host player dies. Deaths of other
	/// actors are ignored.
	/// </summary>
	private void OnActorDead(int playerId)
	{
		if (playerId == Singleton<CtiPlayerManager>.instance.HostPlayerID)
		{
			this.shootJoystick.TryUp(null, true);
			this.moveJoystick.TryUp(null, true);
			this.cameraJoystick.TryUp(null, true);
			if (this.titanShootJoystick != null)
			{
				this.titanShootJoystick.TryUp(null, true);
			}
		}
	}

	/// <summary>
	/// Only the shoot joystick is released, so a press in progress is dropped. In the thrown-weapon
	/// path of OnShootStateChanged, a cancelled release fires nothing.
	/// </summary>
	private void OnCancelBtnClicked()
	{
		this.shootJoystick.TryUp(null, true);
	}

	/// <summary>
	/// The flag is passed straight to the widget's abortCheck. If the widget is absent, the event
	/// is dropped.
	/// </summary>
	private void OnAutoRunAborted(bool flag)
	{
		if (this.autoRunWidget != null)
		{
			this.autoRunWidget.abortCheck = flag;
		}
	}

	/// <summary>
	/// Auto-run starts only when the stick is pushed almost fully and mostly forward: the rate is
	/// at least 0.95 and y is greater than |x|. For example, moveVec (0.3, 0.9) at rate 0.97 starts
	/// it, while (0.9, 0.3) or any rate of 0.9 stops it. This runs on every drag update.
	/// </summary>
	private void OnMoveDragUpdate(JoystickContext context)
	{
		if (this.autoRunWidget == null)
		{
			return;
		}
		if (context.rate >= 0.95f && context.moveVec.y > Mathf.Abs(context.moveVec.x))
		{
			this.autoRunWidget.StartUpdate();
		}
		else
		{
			this.autoRunWidget.StopUpdate();
		}
	}

	/// <summary>
	/// Turns the camera from the shoot stick's drag. It returns early if there is no valid host
	/// player, battle camera or weapon module.
	/// </summary>
	private void OnShootDragUpdate(JoystickContext context)
	{
		if (!CtiUtility.IsHostPlayerValid() || Singleton<CameraSystem>.instance.battleCamera == null)
		{
			return;
		}
		IEntityWeaponSystem weaponModule = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.WeaponModule;
		if (weaponModule == null)
		{
			return;
		}
		CtiBaseCombatWeapon currentWeapon = weaponModule.GetCurrentWeapon();
		// For slot index 4 with a bullet entity, the path preview is shown and the camera moves
		// through two calls: first by both axes, then by horizontal delta only. Other slots hide
		// the preview and turn the camera by both axes.
		if (weaponModule.GetCurrentWeaponSlotIndex() == 4)
		{
			if (currentWeapon.bulletEnt != null)
			{
				IBulletEntityData data = currentWeapon.bulletEnt.GetData();
				Singleton<CameraSystem>.instance.battleCamera.InputCamera(context.delta.x, -context.delta.y);
				float d = data.v0;
				if (!context.isValid)
				{
					// The preview's launch vector points along the camera yaw and 10 degrees above
					// its pitch, because a negative Unity x-euler tilts upward. This -10 matches
					// grePitch. The vector's length is the bullet's v0, for example 20 units for
					// v0 = 20.
					Vector3 d2 = new Vector3(Singleton<CameraSystem>.instance.battleCamera.EulerAngles.x + -10f, Singleton<CameraSystem>.instance.battleCamera.EulerAngles.y, 0f);
					Vector3 worldPoint = Quaternion.Euler(d2) * Vector3.forward * d;
					Singleton<EventManager>.instance.BroadCast<Vector3, float, float>(EventID.HostActor_GrenedePath_Show, worldPoint, 0.3f, data.drag);
					Singleton<CameraSystem>.instance.battleCamera.InputCamera(context.delta.x, 0f);
				}
				else
				{
					Vector3 d3 = new Vector3(Singleton<CameraSystem>.instance.battleCamera.EulerAngles.x + -10f, Singleton<CameraSystem>.instance.battleCamera.EulerAngles.y, 0f);
					Vector3 worldPoint2 = Quaternion.Euler(d3) * Vector3.forward * d;
					Singleton<EventManager>.instance.BroadCast<Vector3, float, float>(EventID.HostActor_GrenedePath_Show, worldPoint2, 0.3f, data.drag);
					Singleton<CameraSystem>.instance.battleCamera.InputCamera(context.delta.x, 0f);
				}
			}
		}
		else
		{
			Singleton<EventManager>.instance.BroadCast(EventID.HostActor_GrenedePath_Hide);
			Singleton<CameraSystem>.instance.battleCamera.InputCamera(context.delta.x, -context.delta.y);
		}
	}

	/// <summary>
	/// A dead or reborning host clears the shoot flag and hides the preview before anything else.
	/// This happens whether the stick was pressed or released.
	/// </summary>
	private void OnShootStateChanged(JoystickContext context)
	{
		if (CtiUtility.IsHostPlayerValid())
		{
			EPlayerState playerState = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.playerState;
			if (playerState == EPlayerState.E_PLAYER_ST_DEAD || playerState == EPlayerState.E_PLAYER_ST_REBORN)
			{
				Singleton<InputHandler>.instance.IsShoot = false;
				Singleton<EventManager>.instance.BroadCast(EventID.HostActor_GrenedePath_Hide);
				return;
			}
		}
		if (!CtiUtility.IsHostPlayerValid() || Singleton<CameraSystem>.instance.battleCamera == null)
		{
			return;
		}
		CtiAbstractWeaponSystem weaponModule = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.WeaponModule;
		if (weaponModule == null)
		{
			return;
		}
		CtiBaseCombatWeapon currentWeapon = weaponModule.GetCurrentWeapon();
		// In slot 4, pressing the stick sends hide flag 12 as true and releasing sends it as
		// false. A shot is fired only on a release that was not cancelled. IsShoot is left
		// untouched on this path.
		if (weaponModule.GetCurrentWeaponSlotIndex() == 4)
		{
			if (currentWeapon.bulletEnt != null)
			{
				IBulletEntityData data = currentWeapon.bulletEnt.GetData();
				Singleton<EventManager>.instance.BroadCast<int, bool>(EventID.Battle_Widget_HideFlag, 12, context.state == EInputState.Down);
				if (context.state == EInputState.Down)
				{
					if (!context.isValid)
					{
						float d = data.v0;
						Vector3 d2 = new Vector3(Singleton<CameraSystem>.instance.battleCamera.EulerAngles.x + -10f, Singleton<CameraSystem>.instance.battleCamera.EulerAngles.y, 0f);
						Vector3 worldPoint = Quaternion.Euler(d2) * Vector3.forward * d;
						Singleton<EventManager>.instance.BroadCast<Vector3, float, float>(EventID.HostActor_GrenedePath_Show, worldPoint, 0.3f, data.drag);
						Singleton<CameraSystem>.instance.battleCamera.InputCamera(context.delta.x, 0f);
					}
				}
				else if (!context.isCanceled)
				{
					float d3 = data.v0;
					// The shot starts at the host's foot position plus the muzzle offset. It uses
					// the same 10-degree-raised camera direction as the preview, normalised to
					// unit length. BattleWeapon_OnGrenadeChanged is broadcast only when Shoot
					// returns true.
					Vector3 vector = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.playerController.footPosition + Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.entityData.muzzleOffset;
					Vector3 d4 = new Vector3(Singleton<CameraSystem>.instance.battleCamera.EulerAngles.x + -10f, Singleton<CameraSystem>.instance.battleCamera.EulerAngles.y, 0f);
					Vector3 d5 = Quaternion.Euler(d4) * Vector3.forward * d3;
					if (currentWeapon.Shoot(vector, d5.normalized))
					{
						Singleton<EventManager>.instance.BroadCast(EventID.BattleWeapon_OnGrenadeChanged);
					}
				}
			}
		}
		else
		{
			// For every other slot, IsShoot follows the stick directly: true while it is held down
			// and false for any other state.
			Singleton<InputHandler>.instance.IsShoot = (context.state == EInputState.Down);
			Singleton<EventManager>.instance.BroadCast(EventID.HostActor_GrenedePath_Hide);
		}
		// Any release hides the preview, whichever branch ran above. This also covers the slot-4
		// path, which does not hide it on its own.
		if (context.state == EInputState.Up)
		{
			Singleton<EventManager>.instance.BroadCast(EventID.HostActor_GrenedePath_Hide);
		}
	}

	/// <summary>
	/// The titan stick only switches the shared IsShoot flag. Unlike the regular shoot stick, it
	/// has no path preview and no dead-player check.
	/// </summary>
	private void OnTitanShootStateChanged(JoystickContext context)
	{
		if (!CtiUtility.IsHostPlayerValid() || Singleton<CameraSystem>.instance.battleCamera == null)
		{
			return;
		}
		Singleton<InputHandler>.instance.IsShoot = (context.state == EInputState.Down);
	}

	/// <summary>
	/// Camera input is ignored while the host is dead or reborning. When no valid host exists, the
	/// state check is skipped and the camera still turns.
	/// </summary>
	private void OnCameraDragUpdate(JoystickContext context)
	{
		if (CtiUtility.IsHostPlayerValid())
		{
			EPlayerState playerState = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.playerState;
			if (playerState == EPlayerState.E_PLAYER_ST_DEAD || playerState == EPlayerState.E_PLAYER_ST_REBORN)
			{
				return;
			}
		}
		// The y delta is negated before reaching the camera, so an upward drag gives a negative
		// vertical input.
		Singleton<CameraSystem>.instance.battleCamera.InputCamera(context.delta.x, -context.delta.y);
	}

	/// <summary>
	/// IsControlling stays true only while the camera stick is held down.
	/// </summary>
	private void OnCameraStateChanged(JoystickContext context)
	{
		Singleton<CameraSystem>.instance.battleCamera.IsControlling = (context.state == EInputState.Down);
	}

	/// <summary>
	/// Turns the camera with the same negated-y mapping as the camera stick, but with no
	/// player-state check.
	/// </summary>
	private void OnWatchDragUpdate(JoystickContext context)
	{
		Singleton<CameraSystem>.instance.battleCamera.InputCamera(context.delta.x, -context.delta.y);
	}

	/// <summary>
	/// The pitch offset in degrees that the shoot handlers apply as a literal -10f.
	/// </summary>
	public const float grePitch = -10f;

	private Joystick shootJoystick;

	private Joystick moveJoystick;

	private Joystick titanShootJoystick;

	private Joystick cameraJoystick;

	private AutoRunWidget autoRunWidget;

	/// <summary>
	/// The member order gives the GameObjectInventory index used in Init: MoveTouchArea is 0 and
	/// TitanShootJoystick is 6. Reordering these members would break the hard-coded indices there.
	/// </summary>
	private enum EWidget
	{
		MoveTouchArea,
		MoveJoystick,
		CameraTouchArea,
		CameraJoystick,
		ShootJoystick,
		AutoRunWidget,
		TitanShootJoystick
	}
}
