/// <summary>
/// Shop item kinds: the ShopItemType/ShopSkillType/ShopAgentType fields of the static shop tables, the shop's
/// type and sub-type tabs, and the keys of ShopPanel's per-kind maps. ParachuteBase and Parachute are the static
/// data's names of the parachute background and pattern.
/// </summary>
public enum EShopItemType
{
    ParachutePattern = 0,
    ParachuteBackground = 1,
    Hat = 2,
    BackPack = 3,
    Skill = 4,
    SkillPassive = 5,
    Agent = 6,

    Parachute = ParachutePattern,
    ParachuteBase = ParachuteBackground,
}
