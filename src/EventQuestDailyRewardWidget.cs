/*
 * Builds the daily-activity reward section: one reward box per child of the box root, the progress
 * slider and the current activity number. Init creates the reward infos and loads their ids and
 * thresholds from the static reward table. It sorts them by threshold and binds the boxes and
 * slider markers to the same info objects. Updates from the player model recompute the slider
 * fraction and each reward's state, and those state changes repaint every bound cell through its
 * listeners.
 */
using Chiji.cache.proxy_model;
using Chiji.Game.Data;
using Chiji.Gameplay.UI;
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.Utilities;

public class EventQuestDailyRewardWidget : UIComponent
{
    enum EWidget
    {
        ActiveText,
        BoxRoot,
        ActiveSlider,
    }

    /// <summary>
    /// Shared with the box cells and slider markers. After InitInfos it is sorted ascending by
    /// activityValue, which the search in UpdateActivity relies on.
    /// </summary>
    private EventQuestRewardInfo[] infos;
    private EventQuestDailyRewardCell[] cells;
    private EventQuestDailyRewardSlider activeSlider;
    private Text activityText;
    
    protected override bool Init()
    {
        GameObjectInventory gameObjectInventory = GetComponent<GameObjectInventory>();

        GameObject boxRoot = gameObjectInventory.Get((int) EWidget.BoxRoot);
        int childCount = boxRoot.transform.childCount;

        infos = new EventQuestRewardInfo[childCount];
        cells = new EventQuestDailyRewardCell[childCount];
        
        for (int i = 0; i < childCount; i++)
        {
            infos[i] = new EventQuestRewardInfo();
            EventQuestDailyRewardCell cell = boxRoot.transform.GetChild(i).gameObject.AddComponent<EventQuestDailyRewardCell>();
            cell.Initialize(m_window);
            cells[i] = cell;
        }
        
        // The slider and text must be set before InitInfos, which binds the slider and calls
        // UpdateActivity.
        activeSlider = gameObjectInventory.AddComponent<EventQuestDailyRewardSlider>((int) EWidget.ActiveSlider);
        activeSlider.Initialize(m_window);
        activityText = gameObjectInventory.GetComponent<Text>((int) EWidget.ActiveText);
        InitInfos();
        return base.Init();
    }

    private void InitInfos()
    {
        foreach (var kvp in StaticDataManager.instance.dailyTaskRewardMap)
        {
            io.dranonix.chiji.fbs.DailyTaskReward rewardInfo = kvp.Value;
            // Table ids are 1-based slots, e.g. Rid 3 fills infos[2]. Ids beyond the box count are
            // dropped, and unfilled slots keep id 0 and threshold 0.
            int index = rewardInfo.Rid - 1;

            if (index >= 0 && index < infos.Length)
            {
                infos[index].Adapt(rewardInfo);
            }
        }

        //根据活跃度排序
        for (int i = 0; i < infos.Length - 1; i++)
        {
            // After pass i, infos[i] holds the smallest remaining threshold, so the array ends
            // ascending, e.g. 40, 20, 60 becomes 20, 40, 60. The comparison with j == i does
            // nothing.
            for (int j = i; j < infos.Length; j++)
            {
                if (infos[i].activityValue > infos[j].activityValue)
                {
                    EventQuestRewardInfo tmp = infos[i];
                    infos[i] = infos[j];
                    infos[j] = tmp;
                }
            }
        }

        // Boxes and markers bind the sorted infos, so display order follows the threshold rather
        // than Rid.
        for (int i = 0; i < cells.Length; i++)
        {
            cells[i].Set(infos[i]);
        }
        
        activeSlider.Set(ref infos);
        UpdateActivity();
    }

    protected override void RegisterListener()
    {
        var handler = ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int) EFlow.DailyActivityUpdate];
        handler.BubbleEventHandler += OnDailyActivityUpdate;
        
        handler = ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)EFlow.DailyRewardsUpdate];
        handler.BubbleEventHandler += OnDailyRewardsUpdate;
    }

    protected override void RemoveListener()
    {
        var handler = ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)EFlow.DailyActivityUpdate];
        handler.BubbleEventHandler -= OnDailyActivityUpdate;
        
        handler = ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)EFlow.DailyRewardsUpdate];
        handler.BubbleEventHandler -= OnDailyRewardsUpdate;
    }

    private void OnDailyActivityUpdate(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
    {
        UpdateActivity();
    }

    /// <summary>
    /// Closes the waiting panel opened by a claim click in EventQuestDailyRewardCell, once the
    /// claimed list has been applied.
    /// </summary>
    private void OnDailyRewardsUpdate(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
    {
        UpdateReceivedState();
        WaitingPanel.TryClose(WaitingID.WaitReceiveDailyReward);
    }

    public void UpdateActivity()
    {
        int activeValue = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().dailyActivity;
        activityText.text = NumericStringManager.instance.GetNumber(activeValue);

        // Index of the highest threshold reached, or -1 when not even the first one is.
        int lastIndex = -1;
        for (int i = 0; i < infos.Length; i++)
        {
            EventQuestRewardInfo info = infos[i];
            if (activeValue >= info.activityValue)
            {
                lastIndex = i;
            }
        }

        // Each gap between neighbouring thresholds gets an equal 1/(n-1) of the bar and fills
        // linearly. With thresholds 20, 40, 60, 80, 100 and activity 50, lastIndex is 1, giving
        // 1/4 + (50-40)/(60-40)/4 = 0.375. Activity below 20 gives 0, and 100 or more gives 1.
        if (lastIndex < 0)
        {
            activeSlider.Value = 0;
        }
        else if (lastIndex + 1 >= infos.Length)
        {
            activeSlider.Value = 1;
        }
        else
        {
            activeSlider.Value = (lastIndex / (float) (infos.Length - 1)) + ((activeValue - infos[lastIndex].activityValue) /
                                 (float) (infos[lastIndex + 1].activityValue - infos[lastIndex].activityValue))/(infos.Length - 1);
        }

        UpdateReceivedState();
    }

    /// <summary>
    /// Received wins over Done, so a claimed tier stays Received even though its threshold is still
    /// met. Otherwise the threshold alone decides between Done and NotYet.
    /// </summary>
    private void UpdateReceivedState()
    {
        int activeValue = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().dailyActivity;
        var received = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().dailyRewards;
        for (int i = 0; i < infos.Length; i++)
        {
            EventQuestRewardInfo info = infos[i];
            if (received.Contains(info.id))
            {
                info.state.Value = (int) ERewardState.Received;
            }
            else if (activeValue >= info.activityValue)
            {
                info.state.Value = (int) ERewardState.Done;
            }
            else
            {
                info.state.Value = (int) ERewardState.NotYet;
            }
        }
    }
}
