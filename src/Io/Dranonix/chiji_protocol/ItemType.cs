/*
 * Item categories as sbyte codes in separate bands, 11 to 20, 31 to 40 and 50 to 55, and numbers
 * between bands name no member.
 */
namespace io.dranonix.chiji_protocol
{
    public enum ItemType : sbyte
    {
        Bullet = 11,
        Equipment = 12,
        Firearms = 13,
        FirearmsAccessories = 14,
        Supply = 15,
        /// <summary>
        /// Values 16 to 18 are left unused.
        /// </summary>
        Grenade = 19,
        Fuel = 20,

        RechargeItem = 31,
        MailTemplate = 32,

		// Nation
		Nation = 35,
		Cash = 36,

        // 商品:降落伞,装备,皮肤
        ParachuteBase = 37,
        Parachute = 38,
        Hat = 39,
        Backpack = 40,

        // 商城物品类型
        ShopItem = 50,
        ChestShop = 51,
        SkillShop = 52,
        
        // Mvp
        Mvp = 53,
        
        // Passive Skill Shop
        PassiveSkillShop = 54,
        
        // Agent Shop
        AgentShop = 55,
    };
}
