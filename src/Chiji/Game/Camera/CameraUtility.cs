using UnityEngine;
using Chiji.Game.Entity;
using Chiji.Game.Weapon;

/// <summary>
/// Rays from the battle camera: where the camera of a state sits around its target's camera root, what it looks
/// at, and how far a look may reach.
/// </summary>
public static class CameraUtility
{
    /// <summary>Orbit distance behind the camera root, per camera state.</summary>
    public static float GetCameraDistance(ECameraStateType state)
    {
        switch (state)
        {
            case ECameraStateType.Aim: return 1.6f;
            case ECameraStateType.Scope:
            case ECameraStateType.FirstPersonSteer: return 0f;
            case ECameraStateType.Vehicle:
            case ECameraStateType.DRIVE: return 6f;
            case ECameraStateType.Titan: return 8f;
            case ECameraStateType.Parachute: return 6f;
            case ECameraStateType.Plane: return 20f;
            case ECameraStateType.Dead: return 4f;
            default: return 3f;
        }
    }

    /// <summary>Sideways offset (over the right shoulder), per camera state.</summary>
    public static float GetCameraSideOffset(ECameraStateType state)
    {
        switch (state)
        {
            case ECameraStateType.Default:
            case ECameraStateType.ThirdPerson:
            case ECameraStateType.Multi_ThirdPerson:
            case ECameraStateType.Watch: return 0.5f;
            case ECameraStateType.Aim: return 0.6f;
            default: return 0f;
        }
    }

    /// <summary>Where the camera of the given state sits for a camera root and a view rotation.</summary>
    public static Vector3 GetCameraPosition(Vector3 root, Quaternion rot, ECameraStateType state)
    {
        return root + rot * new Vector3(GetCameraSideOffset(state), 0f, -GetCameraDistance(state));
    }

    public static Ray GetRay(GameObject cameraRoot, Quaternion rot, ECameraStateType state, ECameraCalcType calc)
    {
        Vector3 root = cameraRoot != null ? cameraRoot.transform.position : Vector3.zero;
        Vector3 forward = rot * Vector3.forward;
        Vector3 origin = GetCameraPosition(root, rot, state);
        if (calc == ECameraCalcType.Accurate)
        {
            // move the start up to the root's depth, so that nothing between the camera and the actor is hit
            float depth = Vector3.Dot(root - origin, forward);
            if (depth > 0f)
                origin += forward * depth;
        }
        return new Ray(origin, forward);
    }

    public static bool GetHit(Ray ray, float distance, ECameraCalcType calc, out RaycastHit hit)
    {
        int mask = LayerMaskCache.GetLayerMask(calc == ECameraCalcType.Accurate ? ELayerMaskType.CameraHit : ELayerMaskType.ObjectHit);
        return Physics.Raycast(ray, out hit, distance, mask);
    }

    /// <summary>The point the entity's camera looks at: the first hit along its ray, or the end of its reach.</summary>
    public static Vector3 GetHitPoint(IEntity entity, Quaternion rot, ECameraStateType state, ECameraCalcType calc)
    {
        GameObject root = entity != null && entity.playerController != null ? entity.playerController.cameraAttachRoot : null;
        if (root == null && entity != null && entity.cachedTrans != null)
            root = entity.cachedTrans.gameObject;
        Ray ray = GetRay(root, rot, state, calc);
        float distance = GetCameraRaycastDistance(entity);
        RaycastHit hit;
        if (GetHit(ray, distance, calc, out hit))
            return hit.point;
        return ray.GetPoint(distance);
    }

    /// <summary>How far the entity's look reaches: its firearm's range, else the global ray length.</summary>
    public static float GetCameraRaycastDistance(IEntity entity)
    {
        if (entity != null && entity.WeaponModule != null)
        {
            CtiBaseCombatWeapon weapon = entity.WeaponModule.GetCurrentWeapon();
            if (weapon is CtiBaseHotWeapon && weapon.GetRange() > 0)
                return weapon.GetRange();
        }
        return GlobalDefine.GLOBAL_RAYCAST_LEN;
    }
}
