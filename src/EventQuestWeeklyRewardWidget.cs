/*
 * Builds one weekly reward cell per child of the cells root and keeps each cell's reward info in
 * step with the player's weekly activity and claimed rewards. Init fills two parallel arrays,
 * infos and cells. InitInfos loads static reward data into the infos, sorts them by activity
 * threshold and binds them to cells by index. After that, the handlers for proxy events 20023 and
 * 20022 rerun the activity pass or the claimed-reward pass on the same shared infos.
 */
using Chiji.Gameplay.UI;
using Chiji.Game.Data;
using Chiji.Gameplay.Utilities;
using Google.Protobuf.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EventQuestWeeklyRewardWidget : UIComponent
{
    private enum EWidget
    {
        ActiveText,
        CellsRoot,
    }

    /// <summary>
    /// Same length as cells, one per child of the cells root; after InitInfos, infos[i] is the info
    /// shown by cells[i].
    /// </summary>
    private EventQuestRewardInfo[] infos;
    private EventQuestWeeklyRewardCell[] cells;
    private Text activityText;

    protected override bool Init()
    {
        var inventory = this.GetComponent<GameObjectInventory>();

        var cellRoot = inventory.Get((int)EWidget.CellsRoot);
        var childCount = cellRoot.transform.childCount;

        infos = new EventQuestRewardInfo[childCount];
        cells = new EventQuestWeeklyRewardCell[childCount];

        for (var i = 0; i < childCount; i++)
        {
            infos[i] = new EventQuestRewardInfo();

            var cell = cellRoot.transform.GetChild(i).gameObject.AddComponent<EventQuestWeeklyRewardCell>();
            cell.Initialize(m_window);

            cells[i] = cell;
        }

        activityText = inventory.GetComponent<Text>((int)EWidget.ActiveText);

        InitInfos();

        return base.Init();
    }
    
    private void InitInfos()
    {
        var idToInfoMap = StaticDataManager.instance.dailyTaskRewardMap;
        var enumerator = idToInfoMap.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var dailyTaskReward = enumerator.Current.Value;
            // Reward ids map to slots by subtracting 101: Rid 101 goes to slot 0 and Rid 105 to
            // slot 4. Ids outside the slot range are skipped, and their infos stay freshly
            // constructed.
            var index = dailyTaskReward.Rid - 100 - 1;
            if (index >= 0 && index < infos.Length)
            {
                infos[index].Adapt(dailyTaskReward);
            }
        }

        // Swap sort, ascending by activityValue. Starting j at i only compares an entry with
        // itself first, which never swaps. With thresholds 60, 20, 40 the order becomes 20, 40,
        // 60.
        for (var i = 0; i < infos.Length - 1; i++)
        {
            for (var j = i; j < infos.Length; j++)
            {
                if (infos[i].activityValue > infos[j].activityValue)
                {
                    var temp = infos[i];
                    infos[i] = infos[j];
                    infos[j] = temp;
                }
            }
        }

        // Runs after sorting, so the leftmost cell gets the lowest threshold.
        for (var i = 0; i < cells.Length; i++)
        {
            cells[i].Set(infos[i]);
        }

        UpdateReceivedState();
        UpdateActivity();
    }

    protected override void RegisterListener()
    {
        var tempModule = ProxyModelManager.instance.chijiProxyModelHandler();
        tempModule.eventHandlers[20023].BubbleEventHandler += OnWeeklyActivityUpdate;
        tempModule.eventHandlers[20022].BubbleEventHandler += OnWeeklyRewardsUpdate;
    }

    protected override void RemoveListener()
    {
        var tempModule = ProxyModelManager.instance.chijiProxyModelHandler();
        tempModule.eventHandlers[20023].BubbleEventHandler -= OnWeeklyActivityUpdate;
        tempModule.eventHandlers[20022].BubbleEventHandler -= OnWeeklyRewardsUpdate;
    }

    private void OnWeeklyActivityUpdate(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
    {
        UpdateActivity();
    }

    private void OnWeeklyRewardsUpdate(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
    {
        UpdateReceivedState();

        WaitingPanel.TryClose(WaitingID.WaitReceiveWeeklyReward);
    }

    public void UpdateActivity()
    {
        var activity = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().weeklyActivity;
        activityText.text = NumericStringManager.instance.GetNumber(activity);

        for (var i = 0; i < infos.Length; i++)
        {
            var info = infos[i];
            // Promotes unclaimed rewards whose threshold is reached. Received states are kept, and
            // a Finished state is not lowered here when activity is below the threshold.
            if (info.state.Value != EventQuestState.Received && activity >= info.activityValue)
            {
                info.state.Value = EventQuestState.Finished;
            }
        }

        for (var i = 0; i < cells.Length; i++)
        {
            cells[i].UpdateActivity(activity);
        }
    }

    private void UpdateReceivedState()
    {
        var rewards = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().weeklyRewards;
        // Each claimed id marks every info with that id as Received. Ids with no matching info
        // have no effect.
        for (var i = 0; i < rewards.Count; i++)
        {
            var id = rewards[i];
            for (var j = 0; j < infos.Length; j++)
            {
                if (infos[j].id == id)
                {
                    infos[j].state.Value = EventQuestState.Received;
                }
            }
        }
    }
}
