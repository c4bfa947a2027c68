using Chiji.Game.Weapon;

namespace Chiji.Game.Fight.Common
{
    /// <summary>The kinds of grenade a thrown grenade is made as (CtiBaseGrenade.Create), by the grenade data's type.</summary>
    public static class S_GrenadeType
    {
        public const CtiGrenadeData.E_TYPE NormalFragGrenade = CtiGrenadeData.E_TYPE.E_FRAG_GRENADE;
    }
}
