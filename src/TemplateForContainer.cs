/*
 * Generic list container with a lazily created static K singleton and a tracked selected element;
 * elements carry an integer Rid that the lookups search linearly. elementList starts null and is
 * assigned only outside this class, and ClearConitainer empties and nulls it, clears the selection
 * and drops the singleton.
 */
using System;
using System.Collections.Generic;

//带ID的单元格
public class TemplateForCell
{
    private int Rid;

    public TemplateForCell ()
    {

    }

    public void SetRid(int rid)
    {
        this.Rid = rid;
    }

    public int GetRid()
    {
        return Rid;
    }
}

//带ID的容器
public class TemplateForContainer<K,T> where K :IContainerManager, new() where T : TemplateForCell
{
    /// <summary>
    /// Static fields in a generic class are separate for each closed type, so each K/T pair has its
    /// own singleton.
    /// </summary>
    private static K instance = default(K);
    
    protected List<T> elementList = null;
    protected T selectedElement = default(T);
    
    #region 基础方法
    //创建单例
    public TemplateForContainer ()
    {

    }

    public static K GetInstance ()
    {
        if ((object)instance == null) {
            instance =  Activator.CreateInstance<K>();
        }
        return instance;
    }
    //初始化
    public virtual void InitContainer ()
    {
    }
    //清理消息队列
    public virtual void ClearMQWhileClose ()
    {
    }
    //释放容器空间
    public virtual void ClearConitainer ()
    {
        if (elementList != null) {
            ClearAllElement();
            elementList = null;
        }
        selectedElement = default(T);
        // Resetting the static instance means a later GetInstance call creates a new K rather than
        // returning the cleared one.
        instance = default(K);
    }
    #endregion
 // 以下，均为标准实现，适合各个子类继承
    #region  元素方法

    public void DeleteElement (T element)
    {
        for (int i = 0; i < GetAllElementCount(); ++i)
            if (element.Equals(elementList[i]))
                elementList.Remove(element);
    }
    //得到列表里面全部元素个数
    public int  GetAllElementCount ()
    {
        // A null list counts as zero, so loops bounded by this count run no iterations before the
        // list exists.
        return (elementList != null) ? elementList.Count : 0;
    }
    //清空列表里面所有元素
    public void ClearAllElement ()
    {
        elementList.Clear();
    }
    //得到所有的元素
    public List<T> GetAllElement ()
    {
        return this.elementList;
    }
    // 是否有被选中的元素
    public bool HasSelectedElement ()
    {
        if ((object)selectedElement == null)
            return false; 
        // A selection that has since been removed from the list counts as not selected.
        return HasElementInContainer (selectedElement);
    }

    public virtual void SetSelectedElement (T element)
    {
        this.selectedElement = element ;
    }
    
    public T GetSelectedElement(){
        return this.selectedElement;
    }
    #endregion

    #region  容器方法
    public void AddElement (T element)
    {
        this.elementList.Add (element);
    }

    public bool HasElementInContainer (T element)
    {
        return this.elementList.Contains(element);
    }

    public bool IsSelectedElement (T element)
    {
        if ((object)selectedElement == null)
            return false;
        
        return this.selectedElement.Equals(element);
    }

    public bool HasSameRidInContainer (int rid)
    {
        for (int i = 0; i<this.GetAllElementCount(); ++i)
            if (elementList[i].GetRid() == rid)
                return true;
        return false;
    }

    public T GetElementByRid (int rid)
    {
        if ((object)elementList == null)
            return default(T);

        for (int i = 0; i<this.GetAllElementCount(); ++i) {
            if (elementList[i].GetRid () == rid) {
                // Returns the first element with the matching Rid; duplicates after it are never
                // reached.
                return elementList[i];
            }
        }

        return default(T);
    }
    #endregion

    #region 子函数
    //重置列表为降序，例如战绩列表(新战绩在前),好友申请列表等.
    public void SortContainer()
    {
        
        // GetComparer is passed as a Comparison delegate, where a negative result puts t1 before
        // t2. The base version returns 0 for every pair, and List.Sort is unstable, so it need not
        // keep the current order.
        elementList.Sort(GetComparer);
    }
    //子类需实现的排序逻辑
    protected virtual int GetComparer (T t1,T t2)
    {
        
        return 0;
    }
    #endregion
}
