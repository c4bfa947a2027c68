/*
 * Shows a marker where the line from the player's muzzle to the aim point is blocked by something
 * other than what the camera is aiming at. About every 0.2 s it picks the host player, or the
 * titan the host drives, and casts the camera ray to find the aim point. It then casts from foot
 * position plus muzzle offset toward that point: a sphere with the current titan weapon's bullet
 * radius inside a titan, a ray of length 10 otherwise. A qualifying hit moves blockObj to that
 * hit's position in this widget's rect; otherwise blockObj is hidden. The titan drive-state event
 * keeps isInTitan current.
 */
using Chiji.Game.Player;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Util;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 警告子弹阻挡提示
/// </summary>
public class BattleAttackWarnWidget : UIComponent
{
    private const float UpdateInterval = 0.2f;  //每隔0.2秒执行一次检测
    private const float CheckMinDist = 50f;     //相机射线打到的点距离小于这个值才进行检测

    private const int AnimLinkLayer = 21;
    private const int TrapElementLayer = 26;

    /// <summary>
    /// Member order is the slot index read from GameObjectInventory, so reordering changes which
    /// object each field gets.
    /// </summary>
    private enum EWidget
    {
        Block,
        OutRange,
    }

    GameObject blockObj;
    GameObject outRangeObj;

    float curTime;
    bool isInTitan;

    protected override bool Init()
    {
        var obj = GetComponent<GameObjectInventory>();
        blockObj = obj.Get((int)EWidget.Block);
        outRangeObj = obj.Get((int)EWidget.OutRange);
        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<int, int, bool>(EventID.Actor_Titan_DriveState_Update, OnTitanStateUpdate);
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<int, int, bool>(EventID.Actor_Titan_DriveState_Update, OnTitanStateUpdate);
        base.RemoveListener();
    }

    /// <summary>
    /// Only events for the host player change isInTitan.
    /// </summary>
    private void OnTitanStateUpdate(int playerId, int titanId, bool flag)
    {
        if (playerId == CtiPlayerManager.instance.HostPlayerID)
        {
            isInTitan = flag;
        }
    }

    private void Update()
    {
        // curTime does not grow on the frame the check runs. At a steady 60 fps it passes 0.2
        // after 13 frames, so the check runs about every 14th frame.
        if (curTime > UpdateInterval)
        {
            curTime = 0;
        }
        else
        {
            curTime += Time.deltaTime;
            return;
        }

        if (CtiUtility.IsHostPlayerValid())
        {
            RaycastHit hit = new RaycastHit();
            Chiji.Game.Player.CtiPlayerHandle currPlayer = null;
            // Inside a titan, both the camera ray and the muzzle cast use the titan's player
            // handle, looked up through the host's remote-player proxy entry. If that entry or
            // handle is missing, the method returns and both markers stay as they were.
            if (isInTitan)
            {
                Chiji.cache.proxy_model.RemoteFightPlayerPM remotePlayerPm;
                if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(CtiPlayerManager.instance.HostPlayerID, out remotePlayerPm))
                {
                    currPlayer = CtiPlayerManager.instance.GetPlayer(remotePlayerPm.spawnTitan.uid);
                }
            }
            else
            {
                currPlayer = CtiPlayerManager.instance.HostPlayer;
            }

            if (currPlayer == null)
                return;

            //先检测相机打到的点
            var ray = CameraUtility.GetRay(currPlayer.playerEntity.playerController.cameraAttachRoot, CameraSystem.instance.battleCamera.transform.rotation, isInTitan ? ECameraStateType.DRIVE : currPlayer.playerEntity.entityHandler.CameraStateType, ECameraCalcType.Accurate);
            // A camera miss hides both markers; this is the only place outRangeObj is changed.
            if (!CameraUtility.GetHit(ray, float.MaxValue, ECameraCalcType.Accurate, out hit))
            {
                outRangeObj.SetActiveSafely(false);
                blockObj.SetActiveSafely(false);
                return;
            }
            // The camera hit is copied out here because hit is reused as the out value of the
            // muzzle cast below.
            var outHitObj = hit.transform.gameObject;
            var outLayer = outHitObj.layer;
            var outHitPoint = hit.point;
            var inHitPoint = currPlayer.playerEntity.playerController.footPosition + currPlayer.playerEntity.entityData.muzzleOffset;

            Vector3 inDir = outHitPoint - inHitPoint;
            bool flag = false;
            float sphereRadius = 0;
            // If the current weapon is not a CtiTitanHotWeapon, flag stays false and blockObj is
            // hidden.
            if (isInTitan)
            {
                Chiji.Game.Weapon.CtiTitanHotWeapon curWeapon;
                curWeapon = currPlayer.playerEntity.WeaponModule.GetCurrentWeapon() as Chiji.Game.Weapon.CtiTitanHotWeapon;
                if (curWeapon != null)
                {
                    sphereRadius = (curWeapon.WeaponData as Chiji.Game.Weapon.CtiTitanWeaponData).mfBulletRadius;
                    flag = Physics.SphereCast(inHitPoint, sphereRadius, inDir, out hit, float.MaxValue, LayerMaskCache.GetLayerMask(ELayerMaskType.CameraHit));
                }
            }
            else
            {
                flag = Physics.Raycast(inHitPoint, inDir, out hit, 10, LayerMaskCache.GetLayerMask(ELayerMaskType.CameraHit));
            }

            if (flag)
            {
                // With the 10-unit ray used outside a titan this distance test always passes, so
                // in practice it only limits the sphere cast.
                if (hit.distance < CheckMinDist && hit.transform.gameObject.layer != AnimLinkLayer)
                {
                    if (!CtiUtility.IsTitanMode() || hit.transform.gameObject.layer != TrapElementLayer)
                    {
                        // The hit counts as a block when it is on a different layer from the aim
                        // target, or on a different object more than 1 unit from the aim point.
                        // For example, a crate on the same layer 0.5 units from the aimed wall is
                        // ignored, while one 3 units away shows the marker.
                        if (hit.transform.gameObject.layer != outLayer || (outHitObj != hit.transform.gameObject && (hit.point - outHitPoint).magnitude > 1f))
                        {
                            Vector2 pos;
                            // The point is pushed out along the surface normal by the sphere
                            // radius, which is zero outside a titan. It is then mapped into this
                            // widget's rect through the UI camera; if that mapping fails, blockObj
                            // keeps its previous position and state.
                            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(CameraSystem.instance.battleCamera.Camera, hit.point + hit.normal * sphereRadius);
                            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, screenPoint, UIWindowManager.instance.m_uiCamera, out pos))
                            {
                                blockObj.transform.localPosition = pos;
                                blockObj.SetActiveSafely(true);
                            }
                            return;
                        }
                    }
                }
            }
            blockObj.SetActiveSafely(false);
        }
    }
}
