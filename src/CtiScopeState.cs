/*
 * Drives the scope camera and weapon scoping for the host player's entity on track 1. It may start
 * only for the host while the activity reports IsPhyScope or IsAimScope, with any held weapon in
 * the ready sub-state, and it may stop only once both flags are false. RefreshScope is the shared
 * path: start, pause, stop and host motion-state events all call it, and it picks the camera state
 * and weapon scope from the current State and activity flags. Init registers the motion listener
 * and Uninit removes it, so the two calls must stay paired.
 */
using System;
using System.Collections.Generic;

using Chiji.Game.Entity;
using Chiji.Game.Weapon;
using Chiji.Game.UI;

using Chiji.Gameplay.Utilities;
using Chiji.Game.Player;

public class CtiScopeState : CtiEntityState
{
    /// <summary>
    /// Reassigned on every RefreshScope call; it holds the current weapon only when that weapon is
    /// a hot weapon, otherwise null.
    /// </summary>
    CtiBaseHotWeapon cachedWeapon = null;

    public CtiScopeState() : base() { }
    public override void Init()
    {
        base.Init();

        TrackIndex = 1;
        AutoStart = true;

        separatePause = true;
        // Uninit removes this same handler with the same type arguments; without that removal the
        // event would keep calling into this state.
        Singleton<EventManager>.instance.RegisterListener<int,int,bool>(EventID.Actor_MotionState_Changed, OnActorMotionChanged);
    }
    protected override bool CanIgnoreSuperior(List<CtiEntityState> stateList)
    {
        // Reads stateList[0] without a count check, so the list must be non-empty; the result is
        // true only when an aim or attack state heads the list.
        return stateList[0] is CtiAimState || stateList[0] is CtiAttackState;
    }
    public override void Uninit()
    {
        Singleton<EventManager>.instance.RemoveListener<int,int,bool>(EventID.Actor_MotionState_Changed, OnActorMotionChanged);
    }

    void OnActorMotionChanged(int playerId, int motionState, bool flag)
    {
        // Both checks must pass: with host 5 and master 5, an event for player 7 is ignored, and
        // so is any event when the master is not the host.
        if ((entityHandler.Master).entityUid != Singleton<CtiPlayerManager>.instance.HostPlayerID ||
            (entityHandler.Master).entityUid != playerId)
            return;

        RefreshScope();
    }

    void RefreshScope()
    {
        // In Start the activity flags choose between Scope and Aim; if neither flag is set,
        // nothing changes. Every other State resets the camera to Default and stops the scope.
        if (State == ESubState.Start)
        {
            cachedWeapon = entityHandler.Master.WeaponModule.GetCurrentWeapon() as CtiBaseHotWeapon;
            // IsPhyScope is tested first, so it wins when both scope flags are set.
            if ((entityHandler.Master.entityActivity as CtiAbstractActivity).IsPhyScope) // 开镜
            {
                if (cachedWeapon != null)
                {
                    // While steering, the camera switch is skipped but the weapon still scopes.
                    if ((entityHandler.Master.entityActivity as CtiAbstractActivity).IsSteer == false) // 是否处于转向动画
                        Singleton<CameraSystem>.instance.ChangeState(ECameraStateType.Scope);

                    cachedWeapon.Scope();
                }
            }
            else if ((entityHandler.Master.entityActivity as CtiAbstractActivity).IsAimScope && cachedWeapon != null) // 不开镜
            {
                cachedWeapon.StopScope();

                if ((entityHandler.Master.entityActivity as CtiAbstractActivity).IsSteer == false)
                    Singleton<CameraSystem>.instance.ChangeState(ECameraStateType.Aim);
            }
        }
        else // 取消射击视野，回到默认状态
        {
            if ((entityHandler.Master.entityActivity as CtiAbstractActivity).IsSteer == false)
                Singleton<CameraSystem>.instance.ChangeState(ECameraStateType.Default);

            cachedWeapon = entityHandler.Master.WeaponModule.GetCurrentWeapon() as CtiBaseHotWeapon;
            if (cachedWeapon != null)
                cachedWeapon.StopScope();
        }
    }

    /// <summary>
    /// Non-host entities never enter this state.
    /// </summary>
    protected override Boolean CanStartState()
    {
        if ((entityHandler.Master).entityUid != Singleton<CtiPlayerManager>.instance.HostPlayerID)
            return false;

        CtiBaseCombatWeapon weapon = (entityHandler.Master).WeaponModule.GetCurrentWeapon();
        if (weapon != null)
        {
            // A held weapon must be E_READY as well as one scope flag being set; with no weapon,
            // only the flags decide.
            return weapon.m_eSubType == CtiBaseCombatWeapon.E_WEAPON_SUB_STATE.E_READY &&
                ((entityHandler.Master.entityActivity as CtiAbstractActivity).IsPhyScope || (entityHandler.Master.entityActivity as CtiAbstractActivity).IsAimScope);
        }

        return (entityHandler.Master.entityActivity as CtiAbstractActivity).IsPhyScope || (entityHandler.Master.entityActivity as CtiAbstractActivity).IsAimScope;
    }

    protected override Boolean CanStopState()
    {
        // The state keeps running while either scope flag is still set.
        return !(entityHandler.Master.entityActivity as CtiAbstractActivity).IsPhyScope && !(entityHandler.Master.entityActivity as CtiAbstractActivity).IsAimScope;
    }

    protected override void OnStartState()
    {
        if ((entityHandler.Master).entityUid == Singleton<CtiPlayerManager>.instance.HostPlayerID)
        {
            // The target search runs before RefreshScope switches the camera.
            Singleton<CameraSystem>.instance.battleCamera.SearchTarget();
            RefreshScope();
        }
    }

    protected override void OnResumeState()
    {

    }

    protected override void OnPauseState()
    {
        if ((entityHandler.Master).entityUid == Singleton<CtiPlayerManager>.instance.HostPlayerID)
        {
        }
        // RefreshScope runs for any master here; its branch depends on State at the time of the
        // call.
        RefreshScope();
    }

    protected override void OnStopState()
    {
        RefreshScope();
    }
}
