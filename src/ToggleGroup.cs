/*
 * Builds one T toggle cell on each child transform and keeps a single selected cell. Selection
 * changes arrive as an int index through the event manager on id, which a subclass sets in
 * SetEventID; SetSelected deselects the previous cell before selecting the new one.
 */
using System.Collections.Generic;
using Chiji.Gameplay.Utilities;
using Chiji.Gameplay.UI;

/// <summary>
/// toggle父类，管理toggle栏里面的toggle格子
/// </summary>
public class ToggleGroup<T,K>:UIComponent where T:ToggleCell where K:UIComponent,new()
{
    /// <summary>
    /// 装载ToggleCell的列表
    /// </summary>
    protected List<T> cells = new List<T>();
    /// <summary>
    /// 当前选择的toggle
    /// </summary>
    protected T selected;

    protected EventID id;
    
    protected sealed override bool Init ()
    {
        // The field's value is passed by value, so an override must assign the id field itself for
        // the listeners to use it.
        SetEventID(id);
        //统一管理每个格子的序号
        for (int i = 0; i < this.transform.childCount; i++)
        {
            cells.Add(transform.GetChild(i).gameObject.AddComponent<T>());
            cells[i].Initialize(m_window);
            // Cell indices follow child order, so cells[i] is child i and matches the index
            // carried by selection events.
            cells[i].SetIndex(i);
            //如果未被赋值，第一个active的toggle作为默认的toggle
            if (selected == null)
            {
                if (cells[i].IsActive)
                {
                    // While nothing is selected, an active cell broadcasts its index and skips the
                    // deselect below; whether later active cells also broadcast depends on a
                    // listener setting selected first.
                    Singleton<EventManager>.instance.BroadCast(EventID.UpGradeSelected,i);//统一下发事件
                    continue;
                }
            }
            
            cells[i].SetSelected(false);
            
            
        }
        SetUIObject();
        return base.Init();
    }

    protected virtual void SetSelected (int index)
    {
        if (selected!=null)
        {
            selected.SetSelected(false);
        }
        
        // An index outside the cell list throws from the list indexer.
        selected = cells[index];
        selected.SetSelected(true);
    }

    /// <summary>
    /// 激活列表中某个toggle
    /// </summary>
    /// <param name="index"></param>
    public void AddNewToggleCell(int index)
    {
        if (index>=cells.Count)
        {
            return;
        }
        cells[index].SetActive(true);
    }

    /// <summary>
    /// 禁用列表中某个toggle
    /// </summary>
    /// <param name="index"></param>
    public void RemoveToggleCell(int index)
    {
        if (index>=cells.Count)
        {
            return;
        }
        cells[index].SetActive(false);
    }
    
    protected override void RegisterListener ()
    {
        Singleton<EventManager>.instance.RegisterListener<int>(id, SetSelected);
        base.RegisterListener();
    }

    protected override void RemoveListener ()
    {
        Singleton<EventManager>.instance.RemoveListener<int>(id, SetSelected);
        base.RemoveListener();
    }
    
    protected virtual void SetEventID (EventID id)
    {
    }
    
    protected virtual void SetUIObject ()
    {
    }
}
