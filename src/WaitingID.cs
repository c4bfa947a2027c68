/// <summary>
/// 等待界面的打开原因
/// </summary>
public enum WaitingID
{
    /// <summary>
    /// Each value is one reason to wait; WaitingPanel keeps them in a set, so a reason opened twice
    /// counts once.
    /// </summary>
    Login,
    LobbyReconnection,
    BattleReconnection,
    RedirectBattleServer,
    WaitFightScenePM,
    WaitMatchConfirm,
    MatchGiveup,
    EnterLoading,
    Recarge,
    WaitShopPay,
    WaitChestPay,
    WaitRankData,
    WaitReceiveQuest,
    WaitReceiveDailyReward,
    WaitReceiveWeeklyReward,
    WaitingPanel,
}
