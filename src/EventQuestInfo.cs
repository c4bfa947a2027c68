/*
 * Holds one daily quest: text ids and rewards copied from the table row, plus the listened
 * progress and state that EventQuestCell subscribes to.
 */
using Chiji.cache.proxy_model;
using Chiji.Gameplay.Utilities;

public class EventQuestInfo
{
    public int id;
    public int nameId;
    public int descId;
    public int actCount;
    public int expCount;
    public int maxCount;
    public int type;
    public int formatValue;
    public ListenedValue<int> curCount = new ListenedValue<int>(0);

    public ListenedValue<int> state = new ListenedValue<int>((int)ERewardState.NotYet);

    public void Adapt(io.dranonix.chiji.fbs.DailyTask task)
    {
        id = task.Rid;
        nameId = task.Taskname;
        descId = task.Explain;
        maxCount = task.Number;
        actCount = task.Active;
        expCount = task.Exp;
        type = task.Type;
        formatValue = task.TaskDescription;
    }

    /// <summary>
    /// Needs maxCount from the table Adapt first. Any positive status means claimed. Otherwise the
    /// count decides, e.g. with maxCount 3, count 3 gives Done and count 2 gives NotYet. A null
    /// record resets to zero progress and NotYet.
    /// </summary>
    public void Adapt(DailyTaskPM pm)
    {
        if (pm != null)
        {
            curCount.Value = pm.count;
            if (pm.status > 0)
            {
                state.Value = (int)ERewardState.Received;
            }
            else
            {
                state.Value = pm.count < maxCount ? (int)ERewardState.NotYet : (int)ERewardState.Done;
            }
        }
        else
        {
            curCount.Value = 0;
            state.Value = (int)ERewardState.NotYet;
        }
    }
}
