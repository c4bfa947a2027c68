/*
 * Drives a button that opens the event panel and shows a dot when some daily task has reached its
 * target count while its status flag is false. The dot is computed in Init and again whenever the
 * proxy model reports a daily task update, addition or deletion. The three handlers are added and
 * removed in matching pairs.
 */
using UnityEngine;
using Chiji.Gameplay.UI;
using io.dranonix.chiji.fbs;
using Chiji.Game.Data;
using Chiji.cache.proxy_model;
using Chiji.Network;
public class EventBtn : UIComponent
{
    private enum EWidget
    {
        Dot,
    }

    EventPanel eventPanel;
    GameObject dotObj;
    protected override bool Init()
    {
        GameObjectInventory inventory = this.GetComponent<GameObjectInventory>();
        dotObj = inventory.Get((int)EWidget.Dot);
        UIEventListener.Get(this.gameObject).SetEvent(UIEventType.PointerClick, OnEventBtnClicked);
        UpdateWidget();
        return base.Init();
    }
    protected override void RegisterListener()
    {
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)MessageId.PmCtDailyTaskUpdate].BubbleEventHandler += OnTaskUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)MessageId.PmCtDailyTaskAdd].BubbleEventHandler += OnTaskUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)MessageId.PmCtDailyTaskDel].BubbleEventHandler += OnTaskUpdate;
        base.RegisterListener();
    }
    protected override void RemoveListener()
    {
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)MessageId.PmCtDailyTaskUpdate].BubbleEventHandler -= OnTaskUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)MessageId.PmCtDailyTaskAdd].BubbleEventHandler -= OnTaskUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)MessageId.PmCtDailyTaskDel].BubbleEventHandler -= OnTaskUpdate;
        base.RemoveListener();
    }
    private void OnTaskUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        UpdateWidget();
    }
    void UpdateWidget()
    {
        bool show = false;
        // Walks the player's tasks and looks each one up in static data by taskRId, skipping tasks
        // with no static entry. For example, a task with count 5 against a Number of 5 and a false
        // status shows the dot, and the loop stops at the first such task.
        using (var it = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().dailyTasks.GetEnumerator())
        {
            while (it.MoveNext())
            {
                var task = it.Current.Value;
                io.dranonix.chiji.fbs.DailyTask data;
                if(Chiji.Game.Data.StaticDataManager.instance.dailyTaskMap.TryGetValue(task.taskRId, out data))
                {
                    if (task.count >= data.Number&&!task.status.ToBool())
                    {
                        show = true;
                        break;
                    }
                }
            }
        }
        dotObj.SetActiveSafely(show);
    }
    /// <summary>
    /// Creates the panel window on the first click and afterwards only re-activates the same one.
    /// </summary>
    void OnEventBtnClicked(UIEvent e)
    {
        if (eventPanel == null)
        {
            eventPanel = EventPanel.CreateWindow();
        }
        eventPanel.SetActive(true);
    }
}
