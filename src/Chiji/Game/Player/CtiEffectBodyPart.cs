using UnityEngine;

namespace Chiji.Game.Player
{
    /// <summary>The painted body parts of a titan: an enemy team's titan shows them in the enemy colour.</summary>
    public class CtiEffectBodyPart : MonoBehaviour
    {
        public void SetTitanEnemy()
        {
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; ++i)
            {
                if (renderers[i].material != null)
                {
                    renderers[i].material.color = GlobalDefine.EnemyColor;
                }
            }
        }
    }
}
