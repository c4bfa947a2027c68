/*
 * Keeps one cell per data entry. Initialize must first give the cell type; each Refresh then
 * reuses cells by position, creates more when the data grows, and recycles the surplus. A Refresh
 * that needs new cells while the object is hidden is kept and replayed from OnEnable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Chiji.Gameplay.UI;
using UnityEngine;

/// <summary>
/// 列表适配器：按数据条数准备单元（cellType 类型的 UICell），逐条 SetCell，多余的回收隐藏
/// </summary>
public class UIGridAdapter : UIComponent
{
    private Type cellType;
    private readonly List<UICell> cells = new List<UICell>();
    private IList pendingData;

    /// <summary>
    /// 指定单元类型，预先准备 preloadCount 个隐藏单元
    /// </summary>
    public void Initialize(UIWindow window, Type cellType, int preloadCount = 0)
    {
        this.cellType = cellType;
        Initialize(window);
        // Preloading counts from the cells already made, so a second Initialize adds only the
        // shortfall.
        for (int i = cells.Count; i < preloadCount; i++)
        {
            UICell cell = CreateCell(i);
            cell.SetActive(false);
        }
    }

    /// <summary>
    /// 用数据刷新列表
    /// </summary>
    public void Refresh(IList data)
    {
        int count = data != null ? data.Count : 0;
        // 隐藏时不新建单元（单元初始化要在显示中查找子控件），显示时再刷新
        if (count > cells.Count && !gameObject.activeInHierarchy)
        {
            pendingData = data;
            return;
        }
        pendingData = null;
        for (int i = 0; i < count; i++)
        {
            UICell cell = i < cells.Count ? cells[i] : CreateCell(i);
            cell.SetActive(true);
            cell.SetCell(data[i]);
        }
        // Surplus cells stay in the list for reuse; only active ones get OnRecycle, so it runs
        // once per hide.
        for (int i = count; i < cells.Count; i++)
        {
            if (cells[i].IsActive)
            {
                cells[i].OnRecycle();
                cells[i].SetActive(false);
            }
        }
    }

    private void OnEnable()
    {
        if (pendingData != null)
        {
            Refresh(pendingData);
        }
    }

    private UICell CreateCell(int index)
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        if (inventory == null)
        {
            inventory = gameObject.AddComponent<GameObjectInventory>();
        }
        // A child already named by the index is reused, otherwise one is made; the view file
        // shapes it for cellType before the script is added.
        Transform existing = transform.Find(index.ToString());
        GameObject go = existing != null ? existing.gameObject : inventory.CreateChild(index.ToString());
        UIView.Shape(go, cellType);
        UICell cell = (UICell)go.AddComponent(cellType);
        cell.Initialize(m_window);
        cells.Add(cell);
        return cell;
    }
}
