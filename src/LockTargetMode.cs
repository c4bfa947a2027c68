/*
 * Base class for camera lock-on modes. It holds the locked target and its player, and exposes
 * virtual hooks that are all empty here. Update forwards to OnUpdate. Subclasses pick candidates
 * from the camera's center ray and call CheckCurTarget to drop a target that has become invalid.
 * Picking and keeping a target both depend on the current weapon's lock range. In mouse mode no
 * target is ever kept.
 */
using System;
using UnityEngine;
using Chiji.Gameplay;
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.Game.Weapon;
using Chiji.Util;

/// <summary>
/// 锁定目标模式。
/// </summary>
public class LockTargetMode
{
    // 锁定目标
    protected GameObject target;
    // 基础相机
    protected BattleCamera camera;

    // 相机旋转回调
    protected System.Action<Vector3> ChangeCameraEuler;

    // 是否正在操作参与自动锁定
    protected bool isControlling;

    // 当前目标的玩家
    protected CtiAbstractPlayer targetPlayer;

    // 屏幕Rect
    protected Rect checkRect = new Rect(0f, 0f, 1f, 1f);
    // Raycast缓存
    protected RaycastHit[] hitArray;

    public LockTargetMode(BattleCamera camera)
    {
        this.camera = camera;
    }

    // 是否已锁定目标
    public bool HasTarget
    { get { return target != null; } }

    public bool IsControlling
    {
        get { return isControlling; }
        set
        {
            // OnControlChanged fires only when the value actually changes, so setting the same
            // value again triggers nothing.
            if (value != isControlling)
            {
                isControlling = value;
                OnControlChanged();
            }
        }
    }

    public void LockTarget(GameObject newTarget, bool bPoint = false)
    {
        // In mouse mode the lock is cleared and the method returns early, so OnTargetChanged is
        // not called.
        if (GlobalDefine.isMouseMode)
        {
            target = null;
            return;
        }

        target = newTarget;

        // 保存目标位置的玩家
        if (newTarget != null)
        {
            CtiCollider collider = newTarget.GetComponent<CtiCollider>();
            if (collider != null)
            {
                CtiAbstractActivity activity = collider.Entity.entityActivity as CtiAbstractActivity;
                if (activity != null)
                {
                    targetPlayer = activity.player;
                }
            }
        }

        // Runs on every call that reaches here, including unlocking with null and relocking the
        // same target.
        OnTargetChanged();

        // 直接转向一下
        if (bPoint)
        {
            // bPoint turns the camera to the new target right away instead of waiting for later
            // updates.
            LookAtTarget();
        }
    }

    public void Update(float deltaTime)
    {
        OnUpdate(deltaTime);
    }

    protected virtual void LookAtTarget()
    {
    }

    public virtual void InputRot(Vector3 deltaEuler)
    {
    }

    protected virtual void OnTargetChanged()
    { }

    public virtual void OnControlChanged()
    { }

    public virtual Vector3 GetLockEuler()
    {
        return Vector3.zero;
    }

    public virtual void OnEnterMode()
    {
    }

    public virtual void OnExitMode()
    {
    }

    protected virtual void OnUpdate(float deltaTime)
    {
    }

    /// <summary>
    /// 有效目标判定，需要在子类中间调用。
    /// </summary>
    protected void CheckCurTarget()
    {
        // The checks run in order and the first failure unlocks and returns: on screen, player
        // alive, followed object present and at least 2 units away, within weapon lock range, then
        // clear line of sight.
        if (target != null)
        {
            // 判断该目标对象是否还在屏幕中
            if ((camera == null) || (camera.Camera == null) || (!checkRect.Contains(camera.Camera.WorldToViewportPoint(target.transform.position))))
            {
                LockTarget(null);
                return;
            }

            Vector3 dir = target.transform.position - camera.transform.position;

            // 目标已被击败
            if (targetPlayer == null || targetPlayer.playerState == EPlayerState.E_PLAYER_ST_DEAD ||
                targetPlayer.playerState == EPlayerState.E_PLAYER_ST_DYING)
            {
                LockTarget(null);
                return;
            }
            // The test compares squared distance, so 4 means 2 units; a target 1.5 units from the
            // followed object gives 2.25 < 4 and is unlocked.
            if (camera.AttachedTarget == null ||
                (camera.AttachedTarget.transform.position - target.transform.position).sqrMagnitude < 4f)
            {
                LockTarget(null);
                return;
            }

            if (!CanLockTarget(target))
            {
                LockTarget(null);
                return;
            }

            float dist = dir.magnitude;
            // The ray is limited to the exact camera-to-target distance, so geometry behind the
            // target cannot block it.
            dir = dir / dist;
            Ray raydir = new Ray(camera.transform.position, dir);
            // Any hit on the ObjectHit mask counts as an obstacle between camera and target.
            if (Physics.Raycast(raydir, dist, LayerMaskCache.GetLayerMask(ELayerMaskType.ObjectHit)))
            {
                LockTarget(null);
                return;
            }
        }
    }

    protected GameObject GetFirstOuterHit()
    {
        // 屏幕中心点射线进行目标判断
        Ray ray = camera.Ray;
        // RaycastAll returns hits in no guaranteed order, so the loop returns the first accepted
        // hit in the array, not necessarily the nearest. hitArray is replaced on every call.
        hitArray = Physics.RaycastAll(ray, CameraUtility.GetCameraRaycastDistance(camera.AttachedEntity), LayerMaskCache.GetLayerMask(ELayerMaskType.LockHit));
        for (int i = 0; i < hitArray.Length; i++)
        {
            // Only OUTER-layer colliders within weapon lock range are considered, and the player
            // must be on a non-host team and neither dead nor dying.
            if (hitArray[i].transform.gameObject.layer == (int)CtiCollider.ECollderLayer.OUTER && CanLockTarget(hitArray[i].transform.gameObject))
            {
                CtiCollider hitCollider = hitArray[i].transform.GetComponent<CtiCollider>();
                if (hitCollider != null)
                {
                    CtiAbstractPlayer hitPlayer = hitCollider.Entity as CtiAbstractPlayer;

                    // 判断该玩家是否存活
                    if (hitPlayer != null && hitPlayer.Colliders != null && hitPlayer.Owner != null && !hitPlayer.Owner.IsHostTeam
                        && hitPlayer.playerState != EPlayerState.E_PLAYER_ST_DEAD && hitPlayer.playerState != EPlayerState.E_PLAYER_ST_DYING)
                    {
                        // 使用body的物理碰撞盒子
                        return hitArray[i].transform.gameObject;
                    }
                }
            }
        }
        return null;
    }

    protected GameObject GetFirstInnerHit()
    {
        // 屏幕中心点射线进行目标判断
        Ray ray = camera.Ray;

        RaycastHit hit;
        // Only the single nearest hit on the RemoteAccurateHit mask is tested, and it is accepted
        // only if it lies on the INNER layer.
        if (Physics.Raycast(ray, out hit, CameraUtility.GetCameraRaycastDistance(camera.AttachedEntity), LayerMaskCache.GetLayerMask(ELayerMaskType.RemoteAccurateHit)))
        {
            if (hit.transform.gameObject.layer == (int)CtiCollider.ECollderLayer.INNER)
            {
                CtiCollider hitCollider = hit.transform.GetComponent<CtiCollider>();
                if (hitCollider != null)
                {
                    IEntity entity = hitCollider.Entity;
                    if (entity != null && entity.Colliders != null && entity.Owner != null && !entity.Owner.IsHostTeam)
                    {
                        // Returns the entity's first collider rather than the collider that was
                        // hit.
                        return entity.Colliders[0].gameObject;
                    }
                }
            }
        }

        return null;
    }

    protected bool CanLockTarget(GameObject go)
    {
        if (camera.AttachedEntity == null)
        {
            return false;
        }

        // Distance is measured from the muzzle, that is, the foot position plus the muzzle offset,
        // not from the camera.
        Vector3 muzzleVeiewPos = camera.AttachedEntity.playerController.footPosition + camera.AttachedEntity.entityData.muzzleOffset;
        float dist = (go.transform.position - muzzleVeiewPos).sqrMagnitude;

        CtiBaseHotWeapon weapon = camera.AttachedEntity.WeaponModule.GetCurrentWeapon() as CtiBaseHotWeapon;
        if (weapon != null)
        {
            float lockRange = (float)weapon.GetWeaponAttribute().mfLockRange;
            // Compares squared values to avoid a square root; with a range of 30 the limit is 900,
            // so a target 28 units away (784) passes.
            if (dist < lockRange * lockRange)
            {
                return true;
            }
        }

        // Also reached when there is no followed entity's weapon, or when the current weapon is
        // not a CtiBaseHotWeapon, since the as cast then yields null.
        return false;
    }
}
