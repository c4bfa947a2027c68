/*
 * Shows the daily quest list in a grid and hosts the daily and weekly reward widgets as child
 * components. Init makes one quest info per static daily task, then UpdateList merges in the
 * player's task data, sorts the list and refreshes the grid. Proxy events 20026, 20028 and 20029
 * each rerun UpdateList. The status event also closes the receive-quest waiting panel.
 */
using System.Collections.Generic;
using Chiji.Gameplay.UI;
using Chiji.Game.Data;
using Chiji.Network;
using Chiji.cache.proxy_model;

public class EventQuestWidget : UIComponent
{
    private enum EWidget
    {
        GridAdapter,
        DailyWidget,
        WeeklyWidget,
    }

    private UIGridAdapter gridAdapter;
    /// <summary>
    /// Holds one entry per static daily task. It is re-sorted in place on every update, so an
    /// entry's position is not stable.
    /// </summary>
    private List<EventQuestInfo> questInfoList = new List<EventQuestInfo>();

    protected override bool Init()
    {
        var inventory = this.GetComponent<GameObjectInventory>();
        gridAdapter = inventory.GetComponent<UIGridAdapter>((int)EWidget.GridAdapter);
        gridAdapter.Initialize(m_window, typeof(EventQuestCell), 0);

        var dailyWidget = inventory.AddComponent<EventQuestDailyRewardWidget>((int)EWidget.DailyWidget);
        dailyWidget.Initialize(m_window);

        var weeklyWidget = inventory.AddComponent<EventQuestWeeklyRewardWidget>((int)EWidget.WeeklyWidget);
        weeklyWidget.Initialize(m_window);

        InitInfos();
        UpdateList();

        gridAdapter.Refresh(questInfoList);

        return base.Init();
    }

    private void InitInfos()
    {
        var idToInfoMap = StaticDataManager.instance.dailyTaskMap;
        var enumerator = idToInfoMap.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var dailyTask = enumerator.Current.Value;
            var info = new EventQuestInfo();
            info.Adapt(dailyTask);
            questInfoList.Add(info);
        }
    }

    protected override void RegisterListener()
    {
        var tempModule = ProxyModelManager.instance.chijiProxyModelHandler();
        tempModule.eventHandlers[20026].BubbleEventHandler += OnDailyTackMapUpdate;
        tempModule.eventHandlers[20028].BubbleEventHandler += OnDailyTackCountUpdate;
        tempModule.eventHandlers[20029].BubbleEventHandler += OnDailyTackStatusUpdate;

        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        var tempModule = ProxyModelManager.instance.chijiProxyModelHandler();
        tempModule.eventHandlers[20026].BubbleEventHandler -= OnDailyTackMapUpdate;
        tempModule.eventHandlers[20028].BubbleEventHandler -= OnDailyTackCountUpdate;
        tempModule.eventHandlers[20029].BubbleEventHandler -= OnDailyTackStatusUpdate;

        base.RemoveListener();
    }

    private void OnDailyTackMapUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        UpdateList();
    }

    private void OnDailyTackCountUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        UpdateList();
    }

    private void OnDailyTackStatusUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        UpdateList();

        WaitingPanel.TryClose(WaitingID.WaitReceiveQuest);
    }

    private void UpdateList()
    {
        //update our data
        var tasks = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().dailyTasks;
        var idToInfoMap = tasks;
        var enumerator = idToInfoMap.GetEnumerator();

        for (var i = 0; i < questInfoList.Count; i++)
        {
            var info = questInfoList[i];
            // Every quest the player's task map lacks gets Adapt(null). Each info is therefore
            // adapted on every update, whether or not the player has that task.
            if (!idToInfoMap.ContainsKey(info.id))
            {
                info.Adapt(null);
            }
        }

        // For each player task, a linear search finds the info with the same id and adapts only
        // the first match. Player tasks with no static entry are ignored.
        while (enumerator.MoveNext())
        {
            var dailyTask = enumerator.Current.Value;

            for (var i = 0; i < questInfoList.Count; i++)
            {
                if (questInfoList[i].id == dailyTask.taskRId)
                {
                    questInfoList[i].Adapt(dailyTask);
                    break;
                }
            }
        }
        // Needed because the loop walks the enumerator by hand instead of using foreach.
        enumerator.Dispose();

        questInfoList.Sort(OnQuestInfoListSort);

        //send to adapter
        gridAdapter.Refresh(questInfoList);
    }

    /// <summary>
    /// Ranks Finished first, Accepted next and Received last. Equal states fall back to ascending
    /// id. For example, Finished x against Accepted y gives -1, so x goes first, and two Received
    /// quests with ids 7 and 3 put 3 first. Pairs not covered by the branches below return 0.
    /// </summary>
    private int OnQuestInfoListSort(EventQuestInfo x, EventQuestInfo y)
    {
        if (x.state.Value == y.state.Value)
        {
            return x.id.CompareTo(y.id);
        }

        if (x.state.Value == EventQuestState.Finished)
        {
            return -1;
        }
        else if (x.state.Value == EventQuestState.Received)
        {
            return 1;
        }
        else if (x.state.Value == EventQuestState.Accepted)
        {
            if (y.state.Value == EventQuestState.Finished)
            {
                return 1;
            }
            else if (y.state.Value == EventQuestState.Received)
            {
                return -1;
            }
        }

        return 0;
    }
}
