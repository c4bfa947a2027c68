/*
 * Snaps a position to the environment surface below it with a downward raycast and never returns a
 * height under the swim level. When nothing is hit, the origin's own height is kept before that
 * clamp.
 */
using Chiji.Game;
using Chiji.Game.Data;
using Chiji.UI;
using DG.Tweening;
using UnityEngine;

public static class CommonUtility
{
    public static Vector3 GetTerrainPosition(Vector3 origin,float offsetDown = 3f)
    {
        Vector3 pos = origin;
        RaycastHit hit = new RaycastHit();

        float height = Singleton<Chiji.Game.Data.StaticDataManager>.instance.GetFightSceneConfig().ParachutingHeight;

        // The ray starts offsetDown units under origin (3 by default) and reaches as far as the
        // configured parachuting height.
        if (Physics.Raycast(origin + Vector3.down * offsetDown, Vector3.down, out hit, height, Chiji.Util.CtiUtility.c_environment_layer_filiter))
        {
            pos.y = hit.point.y;
        }

        if (pos.y < Chiji.Util.CtiUtility.c_swim_height)
        {
            pos.y = Chiji.Util.CtiUtility.c_swim_height;
        }

        return pos;
    }

    public static Vector3 GetTitanTerrainPosition(Vector3 origin)
    {
        Vector3 pos = origin;
        RaycastHit hit = new RaycastHit();
        // Unlike GetTerrainPosition, the ray starts at origin itself and reaches a fixed 2000
        // units.
        if (Physics.Raycast(origin, Vector3.down, out hit, 2000, Chiji.Util.CtiUtility.c_environment_layer_filiter))
        {
            pos.y = hit.point.y;
        }

        if (pos.y < Chiji.Util.CtiUtility.c_swim_height)
        {
            pos.y = Chiji.Util.CtiUtility.c_swim_height;
        }

        return pos;
    }
}
