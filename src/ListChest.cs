using UnityEngine;

/// <summary>
/// 待解锁（或待购买）的宝箱：解锁价格随剩余时间计算
/// </summary>
public class ListChest : TemplateForCell
{
    /// <summary>解锁（购买）价格</summary>
    public int UnLockCost;
    /// <summary>货币的物品 rid</summary>
    public int CostType;
    /// <summary>是否用银币</summary>
    public bool isSiliverCoin;
    public Sprite ItemSprite;
    /// <summary>解锁倒计时</summary>
    public LocalTime localTime = new LocalTime();
    /// <summary>描述文本 id</summary>
    public int descrip;
    /// <summary>等级描述</summary>
    public string levelDescrip;
}
