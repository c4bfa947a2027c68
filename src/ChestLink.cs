using UnityEngine;

/// <summary>
/// 开出宝箱后弹窗所需的信息（ShopChestContainer 填写，随 ChestBuyTimeChestPop 发给 TimeChestBuyPop）
/// </summary>
public class ChestLink
{
    /// <summary>商店宝箱 rid</summary>
    public int chestID;
    /// <summary>开出的宝箱 rid</summary>
    public int listchestID;
    public Sprite sprite;
    /// <summary>提示文本 id</summary>
    public int Description;
    /// <summary>宝箱标题文本 id，0 表示没有</summary>
    public int chestDesc;
}
