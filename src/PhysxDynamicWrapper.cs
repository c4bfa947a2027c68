using UnityEngine;
using Chiji.Game.Scene;

/// <summary>
/// A dynamic object of the scene's physics: a door, with its uid in FightScenePM doors. It registers with the
/// door manager when it wakes, so that door updates (open/close) reach it.
/// </summary>
public class PhysxDynamicWrapper : MonoBehaviour
{
    public int miUid = -1;
    public ObstacleType meType = ObstacleType.eObstacleTypeNone;

    void Awake()
    {
        CtiDoorManager.instance.AddDoor(miUid, this);
    }
}
