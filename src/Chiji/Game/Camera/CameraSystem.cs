using UnityEngine;
using Chiji.Game;
using Chiji.Game.Entity;
using Chiji.Game.Player;

/// <summary>
/// Owns the battle camera: makes it when first asked for (again if a scene change destroyed it), switches its
/// state, and gives the host's shoot direction from what the camera looks at.
/// </summary>
public class CameraSystem : Singleton<CameraSystem>
{
    /// <summary>Near clip plane of the battle camera on foot.</summary>
    public const float mfNearClipNormal = 0.3f;

    /// <summary>The quality settings of the loaded battle scene (set by the scene's SceneQuality).</summary>
    public SceneQuality mSceneQuality;

    private BattleCamera m_battleCamera;

    public BattleCamera battleCamera
    {
        get
        {
            if (m_battleCamera == null)
            {
                GameObject obj = new GameObject("BattleCamera");
                obj.AddComponent<Camera>();
                m_battleCamera = obj.AddComponent<BattleCamera>();
            }
            return m_battleCamera;
        }
    }

    public override void UnInit()
    {
        if (m_battleCamera != null)
            Object.Destroy(m_battleCamera.gameObject);
        m_battleCamera = null;
        mSceneQuality = null;
    }

    /// <summary>The camera exists and follows someone.</summary>
    public bool IsBattleCameraValid()
    {
        return m_battleCamera != null && m_battleCamera.AttachedTarget != null;
    }

    public void ChangeState(ECameraStateType state)
    {
        battleCamera.ChangeState(state);
    }

    /// <summary>Direction from the host's fire point to the point the camera aims at.</summary>
    public Vector3 GetHostShootDirection()
    {
        CtiPlayerHandle host = Singleton<CtiPlayerManager>.instance.HostPlayer;
        if (host == null || host.playerEntity == null)
            return battleCamera.transform.forward;

        CtiAbstractPlayer player = host.playerEntity;
        ECameraStateType state = player.entityHandler != null ? player.entityHandler.CameraStateType : battleCamera.State;
        Vector3 target = CameraUtility.GetHitPoint(player, battleCamera.transform.rotation, state, ECameraCalcType.Accurate);

        Vector3 origin = player.cachedTrans != null ? player.cachedTrans.position : Vector3.zero;
        if (player.WeaponModule != null && player.WeaponModule.GetCurrentWeapon() != null)
            origin = player.WeaponModule.GetFirePoint(player.WeaponModule.GetCurrentWeaponSlotIndex());
        else if (player.playerController != null && player.entityData != null)
            origin = player.playerController.footPosition + player.entityData.muzzleOffset;

        Vector3 dir = target - origin;
        return dir.sqrMagnitude > 1e-6f ? dir.normalized : battleCamera.transform.forward;
    }

    /// <summary>The host gets into a vehicle: the driver's camera follows the vehicle.</summary>
    public void EnableEntity(CtiEntityWrapper entity, bool isSteer)
    {
        if (entity == null)
            return;
        battleCamera.Attach(entity, false);
        battleCamera.ChangeState(isSteer ? ECameraStateType.DRIVE : ECameraStateType.Vehicle);
    }

    /// <summary>The host gets out of a vehicle: the camera follows the host again.</summary>
    public void DisableEntity(CtiEntityWrapper entity, bool isSteer)
    {
        CtiPlayerHandle host = Singleton<CtiPlayerManager>.instance.HostPlayer;
        if (host != null && host.playerEntity != null && host.playerEntity.playerController != null)
            battleCamera.Attach(host.playerEntity.playerController, false);
        battleCamera.ChangeState(ECameraStateType.Default);
    }

    /// <summary>Applies the scene's quality choice to the camera (view distance).</summary>
    public void SetCameraQuality()
    {
        if (mSceneQuality != null)
            mSceneQuality.SetCameraQuality();
    }
}
