/// <summary>
/// 宝箱商店的宝箱列表：随 ChestFrameChange 刷新
/// </summary>
public class ChestFrameComponent : UIGridContainer<ShopChest, ShopChestCell>
{
    protected override void SetEventID(EventID id)
    {
        // Sets the id field to ChestFrameChange first; the base call still gets the caller's id.
        this.id = EventID.ChestFrameChange;
        base.SetEventID(id);
    }
}
