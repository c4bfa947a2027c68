/// <summary>Whether a shop chest is sold for a limited time (ShopChest.type; static OpenTime 0 = time chest).</summary>
public enum ShopChestType
{
    noShopChest,
    timeShopChest,
}
