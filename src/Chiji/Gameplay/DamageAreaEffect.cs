using UnityEngine;

namespace Chiji.Gameplay
{
    /// <summary>The visible wall of the damage (poison) area; CtiDamageArea places and scales its object.</summary>
    public class DamageAreaEffect : MonoBehaviour
    {
    }
}
