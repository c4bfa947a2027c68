// Stand-in for the game's servers: matchmaking in the lobby. Players (alone or as a team) wait in a queue per fight
// mode; the countdown starts with the first one, and when it ends everyone waiting goes into one fight and is
// redirected to the fight server. A fight's end comes back here as each player's result.
using System;
using System.Collections.Generic;
using System.Linq;
using Io.Dranonix.ChijiProtocol.Pb;
using PMI = Chiji.cache.proxy_model.ProxyModelIndex;

namespace Chiji.GameServer
{
    public partial class Lobby
    {
        class QueueEntry
        {
            public List<Player> players = new List<Player>();
            public DateTime since;
        }

        readonly Dictionary<int, List<QueueEntry>> m_queues = new Dictionary<int, List<QueueEntry>>();
        int m_nextScene = 1;
        readonly Dictionary<int, int> m_queueScene = new Dictionary<int, int>();

        PmFields MatchScenePM(Player p)
        {
            int scene = 0;
            m_queueScene.TryGetValue(p.matchMode, out scene);
            return new PmFields()
                .Int(PMI.MatchScenePM_sceneUId, p.status == Player.kStatusMatch ? scene : 0)
                .Int(PMI.MatchScenePM_fightMode, p.matchMode)
                .Int(PMI.MatchScenePM_countdown, p.status == Player.kStatusMatch ? Countdown(p.matchMode) : 0);
        }

        int Countdown(int mode)
        {
            List<QueueEntry> q;
            if (!m_queues.TryGetValue(mode, out q) || q.Count == 0)
            {
                return 0;
            }
            double left = tables.fight.matchWaitSeconds - (DateTime.UtcNow - q[0].since).TotalSeconds;
            return Math.Max(0, (int)Math.Ceiling(left));
        }

        static int TeamSizeOf(int mode)
        {
            switch ((FightMode)mode)
            {
                case FightMode.Team2: return 2;
                case FightMode.Team4: return 4;
                default: return 1;
            }
        }

        void OnWantFight(Player p, IWantFightParam w)
        {
            int mode = (int)w.Mode;
            List<Player> group = p.team != null ? p.team.members.ToList() : new List<Player> { p };
            string why = null;
            if (!p.created) why = "no character";
            else if (p.status != Player.kStatusLobby) why = "not in the lobby";
            else if (p.team != null && p.team.leader != p.uid) why = "only the leader starts";
            else if (group.Count > TeamSizeOf(mode)) why = "team larger than the mode's";
            else if (group.Any(m => m != p && !m.ready)) why = "a member is not ready";
            else if (group.Any(m => m.status != Player.kStatusLobby || m.connection == null)) why = "a member is busy";
            if (why != null)
            {
                Log.Info("lobby: " + p.uid + " match refused: " + why);
                if (group.Any(m => m != p && (m.status == Player.kStatusFight || m.status == Player.kStatusLoading)))
                {
                    PushSystemStatus(p, Config.ErrorMapping.Value.TeammateBattle);
                }
                Push(p, new PmUpdate(PMI.PlayerPM).Int(PMI.PlayerPM_status, p.status));
                return;
            }
            List<QueueEntry> q;
            if (!m_queues.TryGetValue(mode, out q))
            {
                q = new List<QueueEntry>();
                m_queues.Add(mode, q);
            }
            if (q.Count == 0)
            {
                m_queueScene[mode] = m_nextScene++;
            }
            q.Add(new QueueEntry { players = group, since = DateTime.UtcNow });
            foreach (Player m in group)
            {
                // the match's countdown is in place before the status that makes the match widget read it
                m.matchMode = mode;
                Push(m, new PmUpdate(PMI.MatchScenePM)
                    .Int(PMI.MatchScenePM_sceneUId, m_queueScene[mode])
                    .Int(PMI.MatchScenePM_fightMode, mode)
                    .Int(PMI.MatchScenePM_countdown, Countdown(mode)));
                SetStatus(m, Player.kStatusMatch);
            }
            Log.Info("lobby: " + string.Join(",", group.Select(m => m.uid)) + " wait for a " + (FightMode)mode + " fight");
        }

        void OnCancelMatch(Player p)
        {
            CancelMatch(p);
        }

        /// <summary>Takes the player's group out of the queue (the whole team waits and leaves together).</summary>
        void CancelMatch(Player p)
        {
            foreach (List<QueueEntry> q in m_queues.Values)
            {
                QueueEntry e = q.FirstOrDefault(x => x.players.Contains(p));
                if (e == null)
                {
                    continue;
                }
                q.Remove(e);
                foreach (Player m in e.players)
                {
                    SetStatus(m, Player.kStatusLobby);
                    Push(m, new PmUpdate(PMI.MatchScenePM).Int(PMI.MatchScenePM_sceneUId, 0).Int(PMI.MatchScenePM_countdown, 0));
                }
                return;
            }
        }

        /// <summary>Once a second: countdowns, and the queues whose countdown has ended start their fight.</summary>
        public void Tick()
        {
            lock (Gate)
            {
                foreach (KeyValuePair<int, List<QueueEntry>> kv in m_queues)
                {
                    List<QueueEntry> q = kv.Value;
                    if (q.Count == 0)
                    {
                        continue;
                    }
                    int countdown = Countdown(kv.Key);
                    int waiting = q.Sum(e => e.players.Count);
                    if (countdown > 0 && waiting < tables.fight.matchMaxPlayers)
                    {
                        foreach (Player m in q.SelectMany(e => e.players))
                        {
                            Push(m, new PmUpdate(PMI.MatchScenePM).Int(PMI.MatchScenePM_countdown, countdown));
                        }
                        continue;
                    }
                    List<QueueEntry> taken = new List<QueueEntry>();
                    int n = 0;
                    foreach (QueueEntry e in q)
                    {
                        if (n + e.players.Count > tables.fight.matchMaxPlayers) break;
                        taken.Add(e);
                        n += e.players.Count;
                    }
                    q.RemoveAll(taken.Contains);
                    if (q.Count > 0)
                    {
                        m_queueScene[kv.Key] = m_nextScene++;
                        foreach (QueueEntry e in q) e.since = DateTime.UtcNow;
                    }
                    StartFight(kv.Key, taken.Select(e => e.players).ToList());
                }
            }
        }

        void StartFight(int mode, List<List<Player>> groups)
        {
            Fight fight = fightServer.CreateFight(mode, groups);
            foreach (Player m in groups.SelectMany(g => g))
            {
                m.fight = fight;
                m.redirect = new FightStartDTO
                {
                    FightNodeAddress = new LobbyNodeAddressDTO { Ip = fightServer.Host, Port = fightServer.Port },
                    FightUId = fight.uid,
                    FightNodeSpeedUpToggle = false,
                };
                Push(m, new PmUpdate(PMI.MatchScenePM).Int(PMI.MatchScenePM_countdown, 0));
                Push(m, new PmUpdate(PMI.PlayerPM).Msg(PMI.PlayerPM_redirectFightServer, m.redirect));
            }
        }

        /// <summary>The player gives up the fight (from the lobby).</summary>
        void OnLeaveFight(Player p)
        {
            if (p.fight != null)
            {
                fightServer.Leave(p.fight, p.uid);
            }
            if (p.status != Player.kStatusLobby)
            {
                // a teammate still fights: the result waits for the team, the player is back in the lobby now
                SetStatus(p, Player.kStatusLobby);
            }
            else
            {
                // the client's waiting box closes on the status, also when the fight had already ended
                Push(p, new PmUpdate(PMI.PlayerPM).Int(PMI.PlayerPM_status, p.status));
            }
        }

        /// <summary>A player's fight is over: stats, cash, daily tasks, back in the lobby.</summary>
        public void FightEnded(Player p, FightResultDTO r, int mode, int fightPlayers)
        {
            PlayerTotalStatDTO s = p.StatOf(mode);
            s.FightCount++;
            s.KillCount += r.KillCount;
            if (r.Rank == 1) s.WinCount++;
            if (r.Rank <= 10) s.Top10Count++;
            if (r.Rank != 1) s.DeadCount++;
            PmUpdate u = new PmUpdate(PMI.PlayerPM);
            if (r.Cash2 > 0)
            {
                AddCash(p, Config.Cash2RId, r.Cash2, u);
                p.weeklyEarnCash2 += r.Cash2;
                u.Int(PMI.PlayerPM_weeklyEarnCash2, p.weeklyEarnCash2);
            }
            AddExp(p, tables.fight.expPerFight, u);
            int field = (FightMode)mode == FightMode.Team2 ? PMI.PlayerPM_team2Stat : (FightMode)mode == FightMode.Team4 ? PMI.PlayerPM_team4Stat : PMI.PlayerPM_soloStat;
            u.Msg(field, s).Msg(PMI.PlayerPM_oldStat, p.Sum());
            p.fight = null;
            p.redirect = null;
            p.status = Player.kStatusLobby;
            u.Int(PMI.PlayerPM_status, p.status);
            Push(p, u);
            Progress(p, DailyTaskType.DailytaskAnyfight, 1, true);
            Progress(p, TeamSizeOf(mode) > 1 ? DailyTaskType.DailytaskTeamfight : DailyTaskType.DailytaskSolofight, 1, true);
            if (r.KillCount > 0) Progress(p, DailyTaskType.DailytaskKillperson, r.KillCount, true);
            Progress(p, DailyTaskType.DailytaskFightalivetime, r.SurvivalTime, true);
            if (r.Rank <= 10) Progress(p, DailyTaskType.DailytaskFightrank, 1, true);
            NotifyFriendsOfState(p);
            if (r.Rank == 1 && fightPlayers > 1)
            {
                Marquee(tables.marqueeWinNotice, p.nickname);
            }
        }

        /// <summary>The cash2 a fight's result earns: rank and kills by the lobby's table, capped by the week's limit.</summary>
        public int Cash2For(Player p, int rank, int kills, out bool weeklyMax)
        {
            int earned = tables.fight.cash2Participation + kills * tables.fight.cash2PerKill;
            if (rank >= 1 && rank <= tables.fight.cash2ForRank.Count)
            {
                earned += tables.fight.cash2ForRank[rank - 1];
            }
            int limit = data.fightConfig.ByteBuffer != null ? data.fightConfig.WeekSilverLimit : 0;
            weeklyMax = false;
            if (limit > 0 && p.weeklyEarnCash2 + earned >= limit)
            {
                earned = Math.Max(0, limit - p.weeklyEarnCash2);
                weeklyMax = true;
            }
            return earned;
        }
    }
}
