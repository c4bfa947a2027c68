/*
 * Turns the host player's joystick, keyboard and button input into network commands and local
 * events, and keeps the flags that gate them. Listeners registered in Init fill shared state: the
 * stay and move-limit masks, the auto-run and auto-parachute flags, the cached joystick direction
 * and the move state. Update reads that state each frame. UpdateShoot fires while IsShoot is held,
 * UpdateMove sends the resulting direction and move state, and a countdown ends the aim kept after
 * a shot. Button methods such as Jump, Reload and ChangeWeapon are called directly, and several
 * return early while any stay flag is set; UnInit removes the listeners Init registers.
 */
using System;
using Chiji.Gameplay.Utilities;
using UnityEngine;
using Chiji.Game.Player;
using Chiji.Network;
using Chiji.Game.Entity;
using Chiji.Game.Weapon;
using SA.Common.Pattern;
using Chiji.Util;
using Chiji.Game;
using Chiji.Game.Data;
using Chiji.Game.UI;
using Chiji.Gameplay.UI;


public class InputHandler : Singleton<InputHandler>
{
    /// <summary>
    /// Created in Init with seven registered axes; UpdateMove writes the final movement vector into
    /// it, and EntityInput exposes it.
    /// </summary>
    private ActorEntityInputSource _ActorEntityInput;
    /// <summary>
    /// Last valid joystick direction. It is reset to zero when a drag becomes invalid or the
    /// joystick freezes, and UpdateMove ignores it while auto-parachute is enabled.
    /// </summary>
    private Vector2 cachedJoyMoveDir;
    private bool isAutoParaEnable;
    private bool isAutoRun;
    private EAutoParaState autoParaState;
    /// <summary>
    /// Walk or run state taken from the joystick, starting at run; UpdateMove sends it only while
    /// auto-run is off.
    /// </summary>
    private EEntityMoveState moveState = EEntityMoveState.e_EntityMoveSt_Run;

    /// <summary>
    /// Indexed by the move-limit type from HostActor_MoveLimit_Update, so only types 0 and 1 fit;
    /// any true slot zeroes the movement vector.
    /// </summary>
    private bool[] moveLimitMask = new bool[2];
    /// <summary>
    /// Indexed by stay type for the host player only, types 0 and 1. Any true slot makes
    /// EnableAction false, which blocks several actions and zeroes movement.
    /// </summary>
    private bool[] stayMask = new bool[2];
    /// <summary>
    /// One slot per EEntityScopeState value cast to int, three in all; the aim command is true
    /// while any slot is set.
    /// </summary>
    private bool[] scopeFlags = new bool[3];

    private bool isShoot;
    /// <summary>
    /// Seconds left in the prone-shooting window. It is set to grovelShootInterval after each
    /// successful shot while prone and counted down in UpdateShoot.
    /// </summary>
    private float grovelShootTimer;
    private const float grovelShootInterval = 1f;

    public ActorEntityInputSource EntityInput
    {
        get
        {
            return this._ActorEntityInput;
        }
    }

    /// <summary>
    /// After a successful aimed shot the None scope flag stays on for this many seconds, so aim
    /// keeps being sent true until Update's countdown clears it. Each new aimed shot restarts the
    /// full 3 seconds.
    /// </summary>
    private const float AimKeepTime = 3f;
    private bool isStartCountDownAim;
    private float aimCountDown;

    public override void Init()
    {
        this._ActorEntityInput = new ActorEntityInputSource();
        this._ActorEntityInput.RegAxis("Fire1");
        this._ActorEntityInput.RegAxis("Fire2");
        this._ActorEntityInput.RegAxis("Jump");
        this._ActorEntityInput.RegAxis("Crouch");
        this._ActorEntityInput.RegAxis("Grovel");
        this._ActorEntityInput.RegAxis("Aim");
        this._ActorEntityInput.RegAxis("Interact");

        // Each registration here has a matching removal in UnInit; keep the pairs in step when
        // adding events.
        EventManager.instance.RegisterListener<int, int, bool>(EventID.Actor_StayMask_Update, OnActorStayMaskUpdate);
        EventManager.instance.RegisterListener<bool>(EventID.AutoParachute_Enable_Changed, OnAutoParaEnableChanged);
        EventManager.instance.RegisterListener<int>(EventID.AutoParachute_State_Changed, OnAutoParaStateChanged);
        EventManager.instance.RegisterListener<int, int>(EventID.Actor_PlayerState_Changed, OnPlayerStateChanged);
        EventManager.instance.RegisterListener<bool, int>(EventID.HostActor_VehicleState_Update, OnVehicleStateUpdate);
        EventManager.instance.RegisterListener<bool>(EventID.Battle_RunToggle_Update, OnRunToggleUpdate);
        EventManager.instance.RegisterListener<int, bool>(EventID.HostActor_MoveLimit_Update, OnMoveLimitUpdate);
        EventManager.instance.RegisterListener<JoystickContext>(EventID.Joystick_Move_DragUpdate, OnMoveDragUpdate);
        EventManager.instance.RegisterListener<JoystickContext>(EventID.Joystick_Move_StateChanged, OnMoveStateChanged);

        base.Init();
    }

    public override void UnInit()
    {
        EventManager.instance.RemoveListener<int, int, bool>(EventID.Actor_StayMask_Update, OnActorStayMaskUpdate);
        EventManager.instance.RemoveListener<bool>(EventID.AutoParachute_Enable_Changed, OnAutoParaEnableChanged);
        EventManager.instance.RemoveListener<int>(EventID.AutoParachute_State_Changed, OnAutoParaStateChanged);
        EventManager.instance.RemoveListener<int, int>(EventID.Actor_PlayerState_Changed, OnPlayerStateChanged);
        EventManager.instance.RemoveListener<bool>(EventID.Battle_RunToggle_Update, OnRunToggleUpdate);
        EventManager.instance.RemoveListener<bool, int>(EventID.HostActor_VehicleState_Update, OnVehicleStateUpdate);
        EventManager.instance.RemoveListener<int, bool>(EventID.HostActor_MoveLimit_Update, OnMoveLimitUpdate);
        EventManager.instance.RemoveListener<JoystickContext>(EventID.Joystick_Move_DragUpdate, OnMoveDragUpdate);
        EventManager.instance.RemoveListener<JoystickContext>(EventID.Joystick_Move_StateChanged, OnMoveStateChanged);
        base.UnInit();
    }

    private void OnActorStayMaskUpdate(int playerId, int stayType, bool flag)
    {
        // Stay flags of other players are ignored; only the host's state gates input.
        if (playerId != CtiPlayerManager.instance.HostPlayerID)
        {
            return;
        }

        stayMask[stayType] = flag;
    }

    private bool EnableAction
    {
        get
        {
            // Any single set flag blocks action; with both flags clear the result is true.
            for (int i = 0; i < stayMask.Length; i++)
            {
                if (stayMask[i])
                {
                    return false;
                }
            }
            return true;
        }
    }

    private bool IsAim
    {
        get
        {
            // Reads the aim flag back from the host's activity. The setter does not store anything
            // locally; it only sends a command.
            return (CtiPlayerManager.instance.HostPlayer.entityActivity as CtiAbstractActivity).IsAim;
        }
        set
        {
            if (!CtiUtility.IsHostPlayerValid())
            {
                return;
            }
            CtiCommoncmd.instance.SendAim(value);
        }
    }

    private bool IsAimScope
    {
        set
        {
            if (!CtiUtility.IsHostPlayerValid())
            {
                return;
            }
            CtiCommoncmd.instance.SendAimScope(value);
        }
    }

    private bool IsPhyScope
    {
        set
        {
            if (!CtiUtility.IsHostPlayerValid())
            {
                return;
            }
            // The scope is opened locally before the state is sent, and both calls use the same
            // value.
            CtiCommoncmd.instance.OpenScope(value);
            CtiCommoncmd.instance.SendPhyScope(value);
        }
    }

    public void SetScopeState(EEntityScopeState state, bool flag)
    {
        if (!CtiUtility.IsHostPlayerValid())
        {
            return;
        }

        // The flag is stored before the recompute, so the aim value below already includes this
        // change. When the host is invalid, the early return leaves the flag untouched.
        scopeFlags[(int)state] = flag;

        bool aim = false;
        for (int i = 0; i < scopeFlags.Length; i++)
        {
            if (scopeFlags[i])
            {
                aim = true;
                break;
            }
        }
        // Sends the OR of all three flags. Example: None=true, Aim=false, Phy=false sends aim
        // true; clearing None then sends false.
        IsAim = aim;
        switch (state)
        {
            case EEntityScopeState.e_EntityScopeSt_None:
                {
                    // Setting None true starts or restarts the 3-second countdown, and setting it
                    // false stops it; the timer is reset either way.
                    isStartCountDownAim = flag;
                    aimCountDown = AimKeepTime;
                }
                break;
            case EEntityScopeState.e_EntityScopeSt_Aim:
                IsAimScope = flag;
                break;
            case EEntityScopeState.e_EntityScopeSt_Phy:
                IsPhyScope = flag;
                break;
        }
    }

    public void StopAim()
    {
        // Each call resends the OR of the flags still set, so aim may be sent true before the
        // final false. The Aim and Phy calls also send their own scope commands with false.
        SetScopeState(EEntityScopeState.e_EntityScopeSt_None, false);
        SetScopeState(EEntityScopeState.e_EntityScopeSt_Aim, false);
        SetScopeState(EEntityScopeState.e_EntityScopeSt_Phy, false);
    }

    public bool IsShoot
    {
        set
        {
            // Held-fire flag set from outside; UpdateShoot calls Shoot on every frame while it is
            // true.
            isShoot = value;
        }
    }

    private void OnAutoParaEnableChanged(bool isEnable)
    {
        isAutoParaEnable = isEnable;
    }

    private void OnAutoParaStateChanged(int state)
    {
        autoParaState = (EAutoParaState)state;
    }

    private void OnPlayerStateChanged(int playerId, int playerState)
    {
        // Only the host's state changes matter; dying, dead and swimming all drop aim and scopes.
        if (playerId == CtiPlayerManager.instance.HostPlayerID)
        {
            switch ((EPlayerState)playerState)
            {
                case EPlayerState.E_PLAYER_ST_DYING:
                case EPlayerState.E_PLAYER_ST_DEAD:
                case EPlayerState.E_PLAYER_ST_SWIM:
                    {
                        StopAim();
                    }
                    break;
            }
        }
    }

    private void OnRunToggleUpdate(bool value)
    {
        isAutoRun = value;
    }

    private void OnVehicleStateUpdate(bool isTitan, int state)
    {
        // The int state is read as the protocol's VehicleUseType; use types other than the three
        // below change nothing.
        switch ((io.dranonix.chiji_protocol.VehicleUseType)state)
        {
            case io.dranonix.chiji_protocol.VehicleUseType.Drive:
            case io.dranonix.chiji_protocol.VehicleUseType.Sit:
                {
                    StopAim();
                    // Aim stops for both vehicle kinds, but the vehicle camera is used only when
                    // the vehicle is not a titan. Leaving returns the camera to default in every
                    // case.
                    if (!isTitan)
                    {
                        CameraSystem.instance.battleCamera.ChangeState(ECameraStateType.Vehicle);
                    }
                }
                break;
            case io.dranonix.chiji_protocol.VehicleUseType.Leave:
                {
                    CameraSystem.instance.battleCamera.ChangeState(ECameraStateType.Default);
                    break;
                }
        }
    }

    private void OnMoveLimitUpdate(int type, bool value)
    {
        // type must be 0 or 1 to fit the two-slot mask.
        moveLimitMask[type] = value;
    }

    private void OnMoveDragUpdate(JoystickContext context)
    {
        // A valid drag caches its direction, plays the crosshair's run scale and broadcasts
        // Battle_Stop_AutoRun.
        if (context.isValid)
        {
            cachedJoyMoveDir = context.direction;
            if (CtiCrosshairCtrl.instance.mCurrentCrosshair != null)
            {
                CtiCrosshairCtrl.instance.mCurrentCrosshair.RunScale();
            }
            EventManager.instance.BroadCast(EventID.Battle_Stop_AutoRun);
        }
        else
        {
            cachedJoyMoveDir = Vector2.zero;
        }

        // While auto-run is on, moveState is left as it was; otherwise the drag rate picks it.
        // Example: rate 0.6 gives run, but rate 0.5 gives walk because the test is strictly
        // greater.
        if (!isAutoRun)
        {
            if (context.rate > 0.5f)
            {
                moveState = EEntityMoveState.e_EntityMoveSt_Run;
            }
            else
            {
                moveState = EEntityMoveState.e_EntityMoveSt_Walk;
            }
        }
    }

    private void OnMoveStateChanged(JoystickContext context)
    {
        // A frozen joystick stops movement at once, even if no invalid drag update follows.
        if (context.state == EJoystickActiveState.Freeze)
        {
            cachedJoyMoveDir = Vector2.zero;
        }
    }

    private void UpdateMove()
    {
        // Any set move-limit slot blocks all movement below.
        bool canMove = true;
        for (int i = 0; i < moveLimitMask.Length; i++)
        {
            if (moveLimitMask[i])
            {
                canMove = false;
                break;
            }
        }

        // Any held W, A, S or D key broadcasts a stop to auto-run; these keys do not feed inputDir
        // here.
        if (Input.GetKey(KeyCode.W) ||
           Input.GetKey(KeyCode.S) ||
           Input.GetKey(KeyCode.A) ||
           Input.GetKey(KeyCode.D))
        {
            EventManager.instance.BroadCast(EventID.Battle_Stop_AutoRun);
        }

        Vector2 inputDir = Vector2.zero;
        // With auto-parachute enabled the joystick is ignored, so the direction comes only from
        // the auto-parachute state or from auto-run.
        if (!isAutoParaEnable)
        {
            inputDir = cachedJoyMoveDir;
        }
        // The order sets priority. A move limit beats everything, then the auto-parachute XZ state
        // gives Vector2.up. Next, the Y state gives Vector2.down and sends a rush command every
        // frame, and last auto-run gives Vector2.up.
        if (!canMove)
        {
            inputDir = Vector2.zero;
        }
        else if (autoParaState == EAutoParaState.e_Move_XZ)
        {
            inputDir = Vector2.up;
        }
        else if (autoParaState == EAutoParaState.e_Move_Y)
        {
            inputDir = Vector2.down;
            CtiCommoncmd.instance.SendRush(true);
        }
        else if (isAutoRun)
        {
            inputDir = Vector2.up;
        }

        // The stay mask is checked last, so it overrides even the auto-parachute and auto-run
        // directions.
        if (!EnableAction)
        {
            inputDir = Vector2.zero;
        }

        // Normalising gives unit length whatever the stick deflection: (0.3, 0.4) becomes (0.6,
        // 0.8), and a zero vector stays zero.
        inputDir.Normalize();

        if (_ActorEntityInput != null)
        {
            _ActorEntityInput.SetMovementXY(inputDir);
        }

        // The move is sent every frame, zero vectors included.
        CtiCommoncmd.instance.SendMove(inputDir);
        if (CtiPlayerManager.instance.HostPlayer != null)
        {
            var currentWeapon = CtiPlayerManager.instance.HostPlayer.playerEntity.WeaponModule.GetCurrentWeapon() as CtiBaseHotWeapon;
            // Auto-run normally sends sprint, but a standing host whose current hot weapon is
            // reloading, in either reload kind, sends run instead. Without auto-run, the
            // joystick's walk or run state is sent.
            EEntityMoveState autoRunState = EEntityMoveState.e_EntityMoveSt_Sprint;
            if (isAutoRun && CtiPlayerManager.instance.HostPlayer.playerEntity.entityHandler.IsStand && currentWeapon != null)
            {
                if (currentWeapon.m_eSubType == CtiBaseCombatWeapon.E_WEAPON_SUB_STATE.E_RELOAD ||
                    currentWeapon.m_eSubType == CtiBaseCombatWeapon.E_WEAPON_SUB_STATE.E_RELOAD_SINGLY)
                {
                    autoRunState = EEntityMoveState.e_EntityMoveSt_Run;
                }
            }

            CtiCommoncmd.instance.SendMoveState(isAutoRun ? autoRunState : moveState);
        }
    }

    /// <summary>
    /// 跳
    /// </summary>
    public void Jump()
    {
        // Jump is ignored while a stay flag is set, while falling, or while dying.
        if (!EnableAction)
        {
            return;
        }

        EPlayerState playerState = CtiPlayerManager.instance.HostPlayer.playerEntity.playerState;
        if (playerState == EPlayerState.E_PLAYER_ST_FALLING || playerState == EPlayerState.E_PLAYER_ST_DYING)
        {
            return;
        }

        // From standing, the jump is submitted as a pooled local client event and the crosshair
        // plays its jump scale.
        if (playerState == EPlayerState.E_PLAYER_ST_STAND)
        {//站
            CtiClientEvent evt = SmartReferencePool.instance.Fetch<CtiClientEvent>(32, 4);
            evt.eventID = 9;
            CtiLocalEventService.SubmitLocalEvent(evt);

            if (CtiCrosshairCtrl.instance.mCurrentCrosshair != null)
            {
                CtiCrosshairCtrl.instance.mCurrentCrosshair.JumpScale();
            }
        }
        else if (playerState == EPlayerState.E_PLAYER_ST_CROUCH || playerState == EPlayerState.E_PLAYER_ST_GROVEL)
        {//爬/蹲
            // From crouch or prone, the jump button stands the player up and stops auto-run; other
            // states do nothing.
            CtiCommoncmd.instance.SendStand();
            EventManager.instance.BroadCast(EventID.Battle_Stop_AutoRun);
        }
    }

    public void HandleDoor(int index)
    {
        if(!EnableAction)
        {
            return;
        }
        EventManager.instance.BroadCast<int>(EventID.HostActor_HandleDoor, index);
    }

    public void Aid(int index)
    {
        if(!EnableAction)
        {
            return;
        }
        // While the battle progress bar is running, aid is refused with the configured UnableToAct
        // error instead of being broadcast.
        if(BattleProgressBar.isStart)
        {
            EventManager.instance.BroadCast<int>(EventID.BattleWrongNotify, StaticDataManager.instance.GetGameConfig().ErrorMapping.Value.UnableToAct);
        }
        else
        {
            EventManager.instance.BroadCast<int>(EventID.HostActor_HandleAid, index);
        }
    }

    public void Stand()
    {
        CtiCommoncmd.instance.SendStand();
    }

    public void Crouch()
    {
        CtiCommoncmd.instance.SendCrouch();
    }

    public void Grovel()
    {
        CtiCommoncmd.instance.SendGrovel();
    }

    /// <summary>
    /// 装弹
    /// </summary>
    public void Reload()
    {
        if(!EnableAction)
        {
            return;
        }
        if (!CtiUtility.IsHostPlayerValid())
        {
            return;
        }

        CtiBaseCombatWeapon weapon = CtiPlayerManager.instance.HostPlayer.playerEntity.WeaponModule.GetCurrentWeapon();
        // A weapon already reloading, in either mode, is not reloaded again, and a missing weapon
        // is skipped.
        if (weapon != null
            && weapon.GetCombatWeaponState() != CtiBaseCombatWeapon.E_WEAPON_SUB_STATE.E_RELOAD
            && weapon.GetCombatWeaponState() != CtiBaseCombatWeapon.E_WEAPON_SUB_STATE.E_RELOAD_SINGLY)
        {
            weapon.Reload();
        }
    }
    
    public void Parachute()
    {
        CtiCommoncmd.instance.Parachute(1, false);
    }

    public void Spawn()
    {
        CtiCommoncmd.instance.Parachute(0, false);
    }

    public void Update(float deltaTime)
    {
        // Shooting runs before movement, then the post-shot aim countdown advances. At expiry,
        // SetScopeState(None, false) also stops the countdown.
        UpdateShoot(deltaTime);
        UpdateMove();

        if (isStartCountDownAim)
        {
            aimCountDown -= Time.deltaTime;
            if (aimCountDown < 0f)
            {
                SetScopeState(EEntityScopeState.e_EntityScopeSt_None, false);
            }
        }
    }

    public void Drive(int index)
    {
        if (!EnableAction)
        {
            return;
        }
        EventManager.instance.BroadCast<int>(EventID.HostActor_HandleDrive, index);
    }

    public void GetOn(int index)
    {
        // Unlike Drive, getting on is broadcast without checking the stay mask.
        EventManager.instance.BroadCast<int>(EventID.HostActor_HandleGetOn, index);
    }

    public void UpdateShoot(float deltaTime)
    {
        // Without a valid host, neither shooting nor the prone-shooting timer is updated.
        if (!CtiUtility.IsHostPlayerValid())
        {
            return;
        }

        CtiPlayerHandle player = CtiPlayerManager.instance.HostPlayer;

        if (isShoot)
        {
            Shoot();
        }

        // While prone, GrovelShooting stays true until the 1-second window from the last prone
        // shot runs out; leaving prone clears it at once.
        if (player.playerEntity.entityHandler.IsGrovel)
        {
            if (player.playerEntity.entityHandler.GrovelShooting)
            {
                grovelShootTimer -= deltaTime;
                if (grovelShootTimer < 0f)
                {
                    player.playerEntity.entityHandler.GrovelShooting = false;
                }
            }
        }
        else
        {
            player.playerEntity.entityHandler.GrovelShooting = false;
        }
    }

    private void Shoot()
    {
        if(!EnableAction)
        {
            return;
        }
        if (!CtiUtility.IsHostPlayerValid())
        {
            return;
        }

        ActionPoint actionPoint = (CtiPlayerManager.instance.HostPlayer.entityActivity as CtiAbstractActivity).ActionPointer();
        // When the host's activity points at an action point whose owner has a master, the shot
        // goes to that master's weapon module, and only while TitanReloadBtn.canClick is true. The
        // host's own weapon is then not used.
        if (actionPoint != null && actionPoint.Owner.master != null)
        {
            if (TitanReloadBtn.canClick)
            {
                actionPoint.Owner.master.WeaponModule.Shoot();
            }
        }
        else if (CtiPlayerManager.instance.HostPlayer.playerEntity.WeaponModule.GetCurrentWeapon() != null)
        {
            IEntity m_EntityRes = CtiPlayerManager.instance.HostPlayer.playerEntity;
            CtiBaseCombatWeapon currentWeapon = m_EntityRes.WeaponModule.GetCurrentWeapon();
            // The top state of animator layer 1 decides what a press does. From the aim state it
            // fires, during reload it fires a single-reload weapon, and otherwise it raises the
            // weapon to aim.
            if (m_EntityRes.entityHandler.AnimatorHandler.GetTopState(1) is CtiAimState)
            {
                // Firing needs BattleReloadBtn.canClick. A successful shot applies the camera's
                // extra effect, stops auto-run, opens the prone window if prone, and restarts the
                // 3-second aim keep through the None scope flag.
                if (BattleReloadBtn.canClick)
                {
                    bool shoot = currentWeapon != null && currentWeapon.Shoot();
                    if (shoot)
                    {
                        CameraSystem.instance.battleCamera.ApplyExtra();
                        EventManager.instance.BroadCast(EventID.Battle_Stop_AutoRun);
                        if (m_EntityRes.entityHandler.IsGrovel)
                        {
                            grovelShootTimer = grovelShootInterval;
                            m_EntityRes.entityHandler.GrovelShooting = true;
                        }
                        SetScopeState(EEntityScopeState.e_EntityScopeSt_None, true);
                    }

                }
            }
            else if (m_EntityRes.entityHandler.AnimatorHandler.GetTopState(1) is CtiReloadState)
            {
                var weapon = currentWeapon as CtiBaseHotWeapon;
                // Only weapons that reload singly may fire during a reload, and this path does not
                // restart the aim keep.
                if (weapon != null && weapon.ReloadSingly)
                {
                    bool shoot = currentWeapon.Shoot();
                    if (shoot)
                    {
                        CameraSystem.instance.battleCamera.ApplyExtra();
                        EventManager.instance.BroadCast(EventID.Battle_Stop_AutoRun);
                        if (m_EntityRes.entityHandler.IsGrovel)
                        {
                            grovelShootTimer = grovelShootInterval;
                            m_EntityRes.entityHandler.GrovelShooting = true;
                        }
                    }
                }
            }
            else
            {
                if (currentWeapon != null)
                {
                    // Aim starts only if there is reserve ammo of the weapon's first ammo type or
                    // rounds in clip 1. With fire still held, a later frame whose top state is the
                    // aim state then fires.
                    if ((m_EntityRes.entityData as CtiPlayerData).GetAmmoCount(currentWeapon.WeaponData.meAmmo1Type) > 0 || currentWeapon.GetClip1() > 0)
                    {
                        m_EntityRes.entityHandler.StartAim();
                    }
                }
            }
        }
    }

    public void ChangeWeapon(int weaponSlot)
    {
        if(!EnableAction)
        {
            return;
        }
        CtiCommoncmd.instance.ChangeWeapon(weaponSlot);
    }
}
