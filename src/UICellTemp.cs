/*
 * Grid cell base, like ToggleCell but derived from UICell: the sealed Init caches the inventory,
 * binds clicks to OnCellClicked and then calls SetUIObject.
 */
using Chiji.Gameplay.UI;

/// <summary>
/// UI格子的基类
/// </summary>
public class UICellTemp : UICell
{
    protected GameObjectInventory inventory;

    protected sealed override bool Init ()
    {
        inventory = GetComponent<GameObjectInventory>();
        UIEventListener.Get(gameObject).SetEvent(UIEventType.PointerClick,OnCellClicked);
        SetUIObject();
        return base.Init();
    }


    protected virtual void OnCellClicked (UIEvent e)
    {
    }

    protected virtual void SetUIObject ()
    {
    }
}
