/*
 * Grid list component where K is the data item type and T the cell type the UIGridAdapter is
 * initialized with. Init fetches the adapter, initializes it with T, then calls SetEventID; any
 * List<K> broadcast on id is forwarded to the adapter by RefressCell.
 */
using System.Collections.Generic;
using Chiji.Gameplay.Utilities;
using Chiji.Gameplay.UI;

/// <summary>
/// UI列表的父类，此类需要子类重载input and eventID.用来初始化列表，并设置刷新列表的方式。
/// </summary>
public class UIGridContainer<K, T> : UIComponent where K : TemplateForCell 
    where T : UICellTemp
{
    protected UIGridAdapter gridAdapter;
    protected EventID id;
    
    protected sealed override bool Init ()
    {
        CreateAllGrid();
        
        return base.Init();
    }

    /// <summary>
    /// 创建列表
    /// </summary>
    private void CreateAllGrid ()
    {
        gridAdapter = gameObject.GetComponent<UIGridAdapter>();
        gridAdapter.Initialize(m_window, typeof(T), 0);
        
        // Overrides must assign the id field rather than the parameter, since RegisterListener and
        // RemoveListener read the field.
        SetEventID(id);
    }
    
    /// <summary>
    /// 设置刷新后调用的事件注册
    /// </summary>
    /// <param name="id"></param>
    protected virtual void SetEventID (EventID id)
    {
    }

    /// <summary>
    /// 刷新列表函数
    /// </summary>
    /// <param name="list"></param>
    public void RefressCell (List<K> list)
    {
        gridAdapter.Refresh(list);
    }
    /// <summary>
    /// 注册全局事件
    /// </summary>
    protected override void RegisterListener ()
    {
        Singleton<EventManager>.instance.RegisterListener<List<K>>(id, RefressCell);
        base.RegisterListener();
    }
    /// <summary>
    /// 注销事件
    /// </summary>
    protected override void RemoveListener ()
    {
        // Removal uses the same id and method group as registration so the listener is matched.
        Singleton<EventManager>.instance.RemoveListener<List<K>>(id, RefressCell);
        base.RemoveListener();
    }
}
