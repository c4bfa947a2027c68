/*
 * Shop item kinds as sbyte 11 to 15; these numbers differ from the like-named ItemType members.
 */
namespace io.dranonix.chiji_protocol
{
    public enum ShopItemType : sbyte
    {
        ParachuteBase = 11,
        Parachute = 12,
        Hat = 13,
        Backpack = 14,
        Skill = 15,
    };
}
