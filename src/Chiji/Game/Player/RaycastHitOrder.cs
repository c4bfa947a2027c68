using System.Collections.Generic;
using UnityEngine;

namespace Chiji.Game.Player
{
    /// <summary>Orders ray hits from the nearest to the farthest.</summary>
    public class RaycastHitOrder : IComparer<RaycastHit>
    {
        public int Compare(RaycastHit a, RaycastHit b)
        {
            return a.distance.CompareTo(b.distance);
        }
    }
}
