/*
 * Shows queued notification infos one at a time in pooled cells, up to a configured capacity.
 * AddInfo queues an info, optionally sorts the queue, and may interrupt the oldest visible cell
 * when all slots are full. Each frame, UpdateFloat pulls the head of the queue into a fresh cell
 * once the interval has passed, then ticks every live cell. Cells report end or interruption
 * through callbacks that return them to the pool. Init must run first because it sets up the
 * config and pool that everything else uses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Chiji.Gameplay.UI;

[RequireComponent(typeof(NotifyWidgetConfig))]
[RequireComponent(typeof(SimpleObjPool))]
public abstract class NotifyWidget<T,U> : UIComponent,IUpdatable where T : NotifyCell where U : NotifyCellInfo
{
    private List<T> cellList = new List<T>();
    private List<U> infoList = new List<U>();

    private NotifyWidgetConfig config;
    private SimpleObjPool objPool;
    private float curTime;

    protected override bool Init()
    {
        config = GetComponent<NotifyWidgetConfig>();
        objPool = GetComponent<SimpleObjPool>();
        // Pooled objects get their cell component and callbacks once, when the pool creates them.
        objPool.Init(config.capacity, OnInitPoolObj);
        return base.Init();
    }

    protected virtual object OnInitPoolObj(GameObject go)
    {
        var component = go.AddComponent<T>();
        component.Initialize(m_window);
        component.SetCallback(OnCellStart, OnCellEnd, OnCellInterrupt);
        if(config.useConstTime)
        {
            // Set only at creation, so every pooled cell keeps the same fixed visible time.
            component.TarTime = config.visibleTime;
        }
        return component;
    }

    public void UpdateFloat(float deltaTime)
    {
        curTime += Time.deltaTime;
        // Short-circuiting means NotifyTop runs only when a slot is free and an info is waiting.
        // The timer resets only when a cell was actually started.
        if (curTime > config.notifyInterval && cellList.Count < config.capacity && infoList.Count > 0 && NotifyTop()) curTime = 0;

        for (int i = 0; i < cellList.Count; i++)cellList[i].UpdateLogic(deltaTime);
    }

    bool NotifyTop()
    {
        if (infoList.Count > 0)
        {
            var cell = FetchCell();
            cell.SetInfo(infoList[0]);
            cell.StartNotify();
            infoList[0].Release();
            infoList.RemoveAt(0);
            return true;
        }
        return false;
    }

    protected virtual void OnCellStart(NotifyCell cell) { }

    protected virtual void OnCellInterrupt(NotifyCell cell) 
    {
        // Frees the slot so a waiting info can be shown on a later update.
        cellList.Remove(cell as T);
        objPool.Release(cell.gameObject);
    }

    protected virtual void OnCellEnd(NotifyCell cell) 
    {
        cellList.Remove(cell as T);
        objPool.Release(cell.gameObject);
    }

    protected virtual int OnSort(NotifyCellInfo x, NotifyCellInfo y) 
    {
        return x.ComparerTo(y);
    }

    public T FetchCell()
    {
        var comp = objPool.FetchComponent<T>();
        // Appending keeps cellList in fetch order, so index 0 is the oldest live cell.
        cellList.Add(comp);
        return comp;
    }

    public void AddInfo(U info)
    {
        infoList.Add(info);

        if (config.usePrioritySort)
        {
            infoList.Sort(OnSort);
        }

        if (config.interrupt && cellList.Count >= config.capacity)
        {
            // Without priority sort, a full widget always interrupts. With it, interruption
            // happens only when the new info compares below the oldest shown info (ComparerTo <
            // 0).
            if (!config.usePrioritySort || (info.ComparerTo(cellList[0].Info) < 0))
            {
                cellList[0].InterruptNotify();
            }
        }
    }

    public override void Close()
    {
        // Only queued infos are released here, because shown infos were already released in
        // NotifyTop.
        for (int i = 0; i < infoList.Count; i++) infoList[i].Release();
        infoList.Clear();
        base.Close();
    }
}
