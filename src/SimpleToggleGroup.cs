/*
 * Turns each child listed by the object's GameObjectInventory into a clickable tab: a click, or
 * setting Index, highlights that tab and reports its position through OnClickCellCallBack. Init
 * must run before Index or SetHighlight, since both walk the inventory that Init fetches.
 */
using System;
using Chiji.Gameplay.UI;
using UnityEngine;

/// <summary>
/// 简单页签组：每个子物体是一个页签，点击选中并回调其序号；选中的页签显示其 "Highlight" 子物体
/// </summary>
public class SimpleToggleGroup : UIComponent
{
    private const string HighlightName = "Highlight";

    public Action<int> OnClickCellCallBack;

    private GameObjectInventory inventory;
    private int index;

    /// <summary>
    /// 选中的页签序号（设置时如点击该页签：高亮并回调）
    /// </summary>
    public int Index
    {
        get { return index; }
        set { OnCellClicked(value); }
    }

    protected override bool Init()
    {
        inventory = GetComponent<GameObjectInventory>();
        for (int i = 0; i < inventory.Count; i++)
        {
            GameObject cell = inventory.Get(i);
            // Copied on each pass so each click handler keeps its own position rather than the
            // loop's final value.
            int cellIndex = i;
            UIEventListener.Get(cell).SetEvent(UIEventType.PointerClick, e => OnCellClicked(cellIndex));
        }
        // The first tab starts highlighted without invoking the callback.
        SetHighlight(0);
        return base.Init();
    }

    private void OnCellClicked(int cellIndex)
    {
        SetHighlight(cellIndex);
        if (OnClickCellCallBack != null)
        {
            OnClickCellCallBack(cellIndex);
        }
    }

    /// <summary>
    /// 高亮第 i 个页签
    /// </summary>
    public void SetHighlight(int i)
    {
        index = i;
        for (int j = 0; j < inventory.Count; j++)
        {
            GameObject cell = inventory.Get(j);
            Transform highlight = cell.transform.Find(HighlightName);
            // A tab without a Highlight child gets one made through its own GameObjectInventory.
            GameObject highlightObj = highlight != null ? highlight.gameObject : cell.GetComponent<GameObjectInventory>().CreateChild(HighlightName);
            highlightObj.SetActive(j == i);
        }
    }
}
