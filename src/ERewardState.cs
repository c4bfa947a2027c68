/// <summary>State of an event quest or activity reward (EventQuestInfo / EventQuestRewardInfo state).</summary>
public enum ERewardState
{
    NotYet = 0,
    Done = 1,
    Received = 2,
}

/// <summary>The same states under the names the quest widgets compare the int state with.</summary>
public static class EventQuestState
{
    public const int Accepted = (int)ERewardState.NotYet;
    public const int Finished = (int)ERewardState.Done;
    public const int Received = (int)ERewardState.Received;
}
