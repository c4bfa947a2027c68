using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 宝箱商店中的一个宝箱（由 ShopChestContainer 按 ChestPM 与静态数据 ChestShopInfo 填写）
/// </summary>
public class ShopChest : TemplateForCell
{
    /// <summary>价格</summary>
    public int coinNum;
    /// <summary>货币的物品 rid</summary>
    public int coinType;
    /// <summary>是否用银币购买</summary>
    public bool isSilverCoin;
    public Sprite imgSprite;
    /// <summary>标题文本 id</summary>
    public int title;
    /// <summary>描述文本 id</summary>
    public int descrip;
    /// <summary>开放时长文本</summary>
    public string time;
    public ShopChestType type;
    public int sort;
    /// <summary>必定掉落的物品</summary>
    public List<ShopChestItem> items = new List<ShopChestItem>();
}
