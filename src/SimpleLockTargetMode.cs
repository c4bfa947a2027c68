/*
 * Lock mode that only forwards the camera and keeps every empty base hook unchanged.
 */
using UnityEngine;
using Chiji.Gameplay;
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.Util;

/// <summary>
/// 简单锁定目标模式。
/// </summary>
public class SimpleLockTargetMode : LockTargetMode
{
    public SimpleLockTargetMode(BattleCamera camera)
        : base(camera)
    { }
}
