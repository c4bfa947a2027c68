/*
 * Holds one leaderboard row's data, filled either from a server rank entry or from the local
 * player's own stats. GetHostRank supplies the player's rank from the leaderboard model. CopyFrom
 * duplicates a row, and OnRelease clears only the name.
 */
using UnityEngine;
using Chiji.cache.proxy_model;

public class LobbyRankInfo : AbstractSmartObj
{
    public int uid;
    public int flagId;
    public int rank;
    public string name;
    public int count;
    public float rate;
    public ERankType rankType;

    /// <summary>
    /// The rank is supplied by the caller, not read from the DTO. A missing stat key gives 0
    /// through TryGetValue. For a rankType other than Kill or Win, count stays 0 and rate keeps its
    /// previous value.
    /// </summary>
    public void Adapt(Io.Dranonix.ChijiProtocol.Pb.RankDTO dto, ERankType rankType, int rank)
    {
        this.rank = rank;
        this.rankType = rankType;

        uid = dto.PlayerUId;
        flagId = dto.Portrait.Nation;
        name = dto.Portrait.Nickname;

        float num = 0;

        switch (rankType)
        {
            // 杀人排行（图标+人数）
            case ERankType.Kill:
                dto.Data.TryGetValue((int)EPlayerTotalStat.KILLED_PLAYERS, out num);
                dto.Data.TryGetValue((int)EPlayerTotalStat.KILL_DEATH_RATIO, out rate);
                break;
            case ERankType.Win:
                dto.Data.TryGetValue((int)EPlayerTotalStat.VICTORIES, out num);
                dto.Data.TryGetValue((int)EPlayerTotalStat.WIN_RATE, out rate);
                break;
        }
        count = (int)num;
    }

    /// <summary>
    /// A null dto leaves every field unchanged. Rates divide by at least 1, so 7 kills with 0
    /// deaths gives 7.0 and 7 kills with 2 deaths gives 3.5. Likewise, 3 wins in 12 fights gives
    /// 0.25.
    /// </summary>
    public void Adapt(PlayerPM playerPm, Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO dto, ERankType rankType, EFightMode fightMode)
    {

        if (dto == null)
        {
            return;
        }
        rank = GetHostRank(fightMode, rankType);


        this.rankType = rankType;
        uid = playerPm.uid;
        flagId = playerPm.nation;
        name = playerPm.nickname;

        switch (rankType)
        {
            // 杀人排行（图标+人数）
            case ERankType.Kill:
                count = dto.KillCount;
                rate = (float)dto.KillCount / Mathf.Max(1, dto.DeadCount);
                break;
            case ERankType.Win:
                count = dto.WinCount;
                rate = (float)dto.WinCount / Mathf.Max(1, dto.FightCount);
                break;
        }
    }

    /// <summary>
    /// Picks the stored rank for the mode and stat pair. Any other mode or stat returns 0, which
    /// the rank widget shows as an empty badge.
    /// </summary>
    private int GetHostRank(EFightMode fightMode, ERankType rankType)
    {
        LeaderboardSystemPM pm = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().LeaderboardSystemPM();
        // 单排
        if (fightMode == EFightMode.Solo)
        {
            switch (rankType)
            {
                // 杀人排行（图标+人数）
                case ERankType.Kill:
                    return pm.mySoloKillRank;
                case ERankType.Win:
                    return pm.mySoloWinRank;
            }
            // 组队
        }
        else if (fightMode == EFightMode.Team2)
        {
            switch (rankType)
            {
                // 杀人排行（图标+人数）
                case ERankType.Kill:
                    return pm.myTeam2KillRank;
                case ERankType.Win:
                    return pm.myTeam2WinRank;
            }
        }
        else if (fightMode == EFightMode.Team4)
        {
            switch (rankType)
            {
                // 杀人排行（图标+人数）
                case ERankType.Kill:
                    return pm.myTeam4KillRank;
                case ERankType.Win:
                    return pm.myTeam4WinRank;
            }
        }
        return 0;
    }

    public void CopyFrom (LobbyRankInfo info)
    {
        uid = info.uid;
        flagId = info.flagId;
        rank = info.rank;
        name = info.name;
        count = info.count;
        rate = info.rate;
        rankType = info.rankType;
    }

    /// <summary>
    /// Only name is reset; the numeric fields keep their values until the next Adapt or CopyFrom.
    /// </summary>
    public override void OnRelease()
    {
        name = string.Empty;
    }
}
