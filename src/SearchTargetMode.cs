/*
 * Picks a target GameObject for the host player from the entity IDs in the fight scene's aoi list.
 * Only entities inside a cone of validAngle degrees around the player's forward direction and
 * nearer than validDist are considered. One method keeps the nearest candidate, the other the one
 * closest to straight ahead. Both return the first collider's GameObject, or null when the host
 * player is invalid, the scene cache is missing or nothing qualifies.
 */
using UnityEngine;
using Chiji;
using Chiji.Game.Player;
using Chiji.Game.Entity;
using Chiji.Util;
using Chiji.cache.proxy_model;

public class SearchTargetMode
{
    /// <summary>
    /// Half-angle of the cone in degrees; Vector3.Angle yields 0 to 180, so an entity 30 or more
    /// degrees off forward is excluded.
    /// </summary>
    private float validAngle = 30;
    private float validDist = 10;

    public SearchTargetMode()
    { }

    /// <summary>
    /// 寻找最近距离的目标
    /// </summary>
    public GameObject SearchNearestDistTarget()
    {
        if (!CtiUtility.IsHostPlayerValid())
        {
            return null;
        }

        Transform playerTransform = CtiPlayerManager.instance.HostPlayer.playerEntity.cachedTrans;
        FightScenePM cache = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM();
        if (cache == null)
        {
            return null;
        }
        // Squared so it compares directly with sqrMagnitude; with 10 this is 100, so an entity 9
        // units away (81) passes and one at exactly 10 fails.
        float validDist = this.validDist * this.validDist;
        float dist = float.MaxValue;
        GameObject target = null;
        for (int i = 0; i < cache.aoi.Count; i++)
        {
            // The host player's own ID is skipped so it never targets itself.
            if (cache.aoi[i] == CtiPlayerManager.instance.HostPlayerID)
            {
                continue;
            }

            int playerID = cache.aoi[i];

            IEntity entity = CtiEntityManager.instance.GetEntity(playerID);
            // Entities without a usable first collider are skipped, since that collider's
            // GameObject is the result.
            if (entity != null && entity.Colliders != null && entity.Colliders.Length > 0 && entity.Colliders[0] != null)
            {
                Vector3 dir = entity.cachedTrans.position - playerTransform.position;
                float thisDist = dir.sqrMagnitude;
                float angle = Vector3.Angle(dir, playerTransform.forward);
                // Strict comparisons mean that on equal distances the earlier aoi entry is kept.
                if (angle < this.validAngle && thisDist < validDist && thisDist < dist)
                {
                    dist = thisDist;
                    target = entity.Colliders[0].gameObject;
                }
            }
        }

        if (target != null)
        {
            return target;
        }

        return null;
    }

    /// <summary>
    /// 寻找最近角度的目标
    /// </summary>
    public GameObject SearchNearestAngleTarget()
    {
        if (!CtiUtility.IsHostPlayerValid())
        {
            return null;
        }

        Transform playerTransform = CtiPlayerManager.instance.HostPlayer.playerEntity.cachedTrans;
        FightScenePM cache = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM();
        if (cache == null)
        {
            return null;
        }

        float validDist = this.validDist * this.validDist;
        float angle = float.MaxValue;
        GameObject target = null;
        for (int i = 0; i < cache.aoi.Count; i++)
        {
            if (cache.aoi[i] == CtiPlayerManager.instance.HostPlayerID)
            {
                continue;
            }
            int playerID = cache.aoi[i];
            IEntity entity = CtiEntityManager.instance.GetEntity(playerID);
            if (entity != null && entity.Colliders != null)
            {
                Vector3 dir = entity.cachedTrans.position - playerTransform.position;
                float thisDist = dir.sqrMagnitude;
                float thisAngle = Vector3.Angle(dir, playerTransform.forward);
                if (thisAngle < this.validAngle && thisDist < validDist && thisAngle < angle)
                {
                    // The collider check comes after the angle test, so an entity without a
                    // collider leaves the best angle unchanged and later entities can still win.
                    if (entity.Colliders != null && entity.Colliders.Length > 0 && entity.Colliders[0] != null)
                    {
                        target = entity.Colliders[0].gameObject;
                        angle = thisAngle;
                    }
                }
            }
        }

        if (target != null)
        {
            return target;
        }

        return null;
    }
}
