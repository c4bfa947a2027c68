/*
 * Base component for a toggle cell: the sealed Init caches the GameObjectInventory, routes pointer
 * clicks to OnCellClicked, then runs the SetUIObject hook before base initialization, so
 * subclasses customise only through the virtual hooks.
 */
using Chiji.Gameplay.UI;

/// <summary>
/// 各类toggle的父类
/// </summary>
public class ToggleCell:UIComponent
{
    protected GameObjectInventory inventory;
    /// <summary>
    /// toggle序号，为了方便赋值
    /// </summary>
    protected  int index;
    
    
    protected sealed override bool Init ()
    {
        inventory = GetComponent<GameObjectInventory>();
        UIEventListener.Get(gameObject).SetEvent(UIEventType.PointerClick,OnCellClicked);
        SetUIObject();
        return base.Init();
    } 
    /// <summary>
    /// 设置序号
    /// </summary>
    /// <param name="index"></param>
    public void SetIndex (int index){
        this.index = index;
    }

    public virtual void SetSelected (bool isSelect)
    {
    }


    protected virtual void OnCellClicked (UIEvent e)
    {
    }

    protected virtual void SetUIObject ()
    {
    }
}
