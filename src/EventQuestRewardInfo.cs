/*
 * Holds one daily-activity reward tier: its table id, its activity threshold and a listened claim
 * state that cells subscribe to.
 */
using Chiji.Gameplay.Utilities;
using io.dranonix.chiji.fbs;
using UnityEngine;

public class EventQuestRewardInfo
{
    public int id;
    public int activityValue;
    public ListenedValue<int> state = new ListenedValue<int>((int)ERewardState.NotYet);

    public void Adapt(DailyTaskReward info)
    {
        id = info.Rid;
        activityValue = info.Active;
    }
    
}
