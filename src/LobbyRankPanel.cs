/*
 * Shows the lobby leaderboard for the fight mode, rank type and fight-count bracket picked in
 * three toggle groups. Each toggle click sends a fetch request to the lobby server. Replies come
 * back as proxy-model events: an MD5 update decides whether the full data must be requested again
 * or the stored board can be shown, and a data update rebuilds the pooled row list. While
 * rebuilding, the host player's own row is merged in and the list is re-sorted when the host
 * belongs to the shown bracket. Leaderboards are keyed as leaderboard type times ten plus section
 * type, both when requesting and when decoding.
 */
using System.Collections.Generic;
using Chiji.Gameplay;
using Chiji.Gameplay.UI;
using Chiji.Network;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Io.Dranonix.ChijiProtocol.Pb;
using io.dranonix.chiji.fbs;
using UnityEngine;
using Chiji.cache;
using Chiji.cache.proxy_model;
using Chiji.Game.Data;

public class LobbyRankPanel: UIComponent
{
    /// <summary>
    /// Passed to every pooled Fetch of LobbyRankInfo in UpdateData.
    /// </summary>
    private const int Capacity = 100;

    /// <summary>
    /// OutTextId is formatted with the bracket's start and end counts; the other two replace it
    /// when the host is under the win or kill limit.
    /// </summary>
    private const int OutTextId = 70072;
    private const int OutWinLimitTextId = 19322;
    private const int OutKillTextId = 19323;

    /// <summary>
    /// Values are slot indices in the GameObjectInventory and must match the prefab's order.
    /// </summary>
    private enum EWidget
    {
        FightModeGrid,
        RankTypeGrid,
        RankFieldGrid,
        Grid,
        HostCell,
        Title,

        OutRoot,
        OutText,
    }

    private SimpleToggleGroup fightModeGroup;
    private SimpleToggleGroup rankTypeGroup;
    private SimpleToggleGroup rankFieldGroup;

    private LobbyRankTitleWidget titleWidget;
    private LobbyRankCell hostRankCell;
    private UIGridAdapter gridAdapter;
    private RectTransform gridTrans;

    private GameObject outRoot;
    private LocalizationText outText;

    private int winLimit;
    private int killLimit;

    /// <summary>
    /// Holds pooled entries; ClearInfoList releases them before each rebuild, so rows must not be
    /// kept elsewhere.
    /// </summary>
    private List<LobbyRankInfo> rankInfoList = new List<LobbyRankInfo>();
    /// <summary>
    /// Reused for the host row and never pooled; when it must join the list, a pooled copy is added
    /// instead.
    /// </summary>
    private LobbyRankInfo hostRankInfo = new LobbyRankInfo();
    /// <summary>
    /// Indexed by (int)ERankField and filled by InitField; slots without a configured section stay
    /// null.
    /// </summary>
    private RankFieldInfo[] rankFieldInfos = new RankFieldInfo[6];
    /// <summary>
    /// Leaderboard key to the last MD5 seen for it, used to tell whether the stored data is stale.
    /// </summary>
    private Dictionary<int, ByteString> cachedMd5Map = new Dictionary<int, ByteString>();



    /// <summary>
    /// Wires the three toggle groups to the same click handler, sets up child widgets, reads
    /// qualification limits, then builds the bracket table.
    /// </summary>
    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();

        fightModeGroup = inventory.AddComponent<SimpleToggleGroup>((int)EWidget.FightModeGrid);
        fightModeGroup.Initialize(m_window);
        fightModeGroup.OnClickCellCallBack = OnClickCell;

        rankTypeGroup = inventory.AddComponent<SimpleToggleGroup>((int)EWidget.RankTypeGrid);
        rankTypeGroup.Initialize(m_window);
        rankTypeGroup.OnClickCellCallBack = OnClickCell;

        rankFieldGroup = inventory.AddComponent<SimpleToggleGroup>((int)EWidget.RankFieldGrid);
        rankFieldGroup.Initialize(m_window);
        rankFieldGroup.OnClickCellCallBack = OnClickCell;

        titleWidget = inventory.AddComponent<LobbyRankTitleWidget>((int)EWidget.Title);
        titleWidget.Initialize(m_window);

        hostRankCell = inventory.AddComponent<LobbyRankCell>((int)EWidget.HostCell);
        hostRankCell.Initialize(m_window);

        gridAdapter = inventory.GetComponent<UIGridAdapter>((int)EWidget.Grid, false);
        gridAdapter.Initialize(m_window, typeof(LobbyRankCell));
        
        gridTrans = inventory.GetComponent<RectTransform>((int)EWidget.Grid, false);

        outRoot = inventory.Get((int)EWidget.OutRoot);
        outText = inventory.GetComponent<LocalizationText>((int)EWidget.OutText, false);
        outText.Initialize(m_window);

        // Minimum win and kill counts the host needs before the out-of-board text shows a bracket
        // range instead of a limit message.
        winLimit = StaticDataManager.instance.GetGameConfig().LeaderboardMinWinCount;
        killLimit = StaticDataManager.instance.GetGameConfig().LeaderboardMinKillCount;

        InitField();
        return base.Init();
    }
    //这一步从tno构建出
    private void InitField()
    {
        List<LeaderboardSection> sections = new List<LeaderboardSection>();
        int count = StaticDataManager.instance.GetGameConfig().LeaderboardSectionsLength;
        for (int i = 0; i < count; i++)
        {
            LeaderboardSection? data = StaticDataManager.instance.GetGameConfig().LeaderboardSections(i);
            if (data.HasValue)
            {
                sections.Add(data.Value);
            }
        }
        for (int i = 0; i < sections.Count; i++)
        {
            LeaderboardSection data = sections[i];
            ERankField field = AdaptUtility.AdaptLeaderboardSectionType((LeaderboardSectionType)data.Level);
            rankFieldInfos[(int)field] = new RankFieldInfo(field, data.Min, data.Max);
        }
    }

    /// <summary>
    /// Both handlers stay attached until RemoveListener, so the events must be removed in the same
    /// pairs.
    /// </summary>
    protected override void RegisterListener()
    {
        //监听md5
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelDataId.leaderboard_md5_data].BubbleEventHandler += OnMD5Update;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelDataId.leaderboard_data].BubbleEventHandler += OnDataUpdate;
        base.RegisterListener();
    }
    protected override void RemoveListener()
    {
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelDataId.leaderboard_md5_data].BubbleEventHandler -= OnMD5Update;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelDataId.leaderboard_data].BubbleEventHandler -= OnDataUpdate;
        base.RemoveListener();
    }

    private void OnMD5Update(ProxyModelUpdateEvent bubbleevent)
    {
        // Only the first changed key in the event is handled.
        UpdateMd5(bubbleevent.curs[0]);
    }
    private void OnDataUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        UpdateData(bubbleevent.curs[0]);
    }
    //如果为null就拿缓存的，，，没缓存就要数据数据,数据和缓存contranst,不同就要拿数据, 服务器默认有空数据给，这里只存server,不直接保留引用
    private void UpdateMd5(int key)
    {
        LeaderboardPM leaderboardPm;
        ByteString md5Final = null;
        if (ProxyModelManager.instance.chijiProxyModelHandler().LeaderboardSystemPM().leaderboards.TryGetValue(key, out leaderboardPm))
        {
            md5Final = leaderboardPm.leaderboardMD5.Md5;
        }
        ByteString md5Cache;
        bool cached = cachedMd5Map.TryGetValue(key, out md5Cache);

        // A first visit has no cached value, so md5Cache is null and a non-null md5Final differs,
        // forcing the fetch.
        if (md5Final == null || md5Final != md5Cache)
        {
            //md5不得不更新
            SendNeedData(true);
        }
        else
        {
            //命中
            WaitingPanel.TryClose(WaitingID.WaitRankData);
            UpdateData(CalcCurKey());
        }
        if (cached)
        {
            cachedMd5Map[key] = md5Final;
        }
        else
        {
            cachedMd5Map.Add(key, md5Final);
        }
    }
    
    /// <summary>
    /// Rebuilds the rows for leaderboard id from the proxy model, merges the host row, sets the
    /// out-of-board text, syncs the toggles to the decoded board and refreshes the grid. If id is
    /// not stored, the list is just left empty.
    /// </summary>
    private void UpdateData(int id)
    {
        WaitingPanel.TryClose(WaitingID.WaitRankData);
        ClearInfoList();
        LeaderboardPM leaderboardPm;
        if (ProxyModelManager.instance.chijiProxyModelHandler().LeaderboardSystemPM().leaderboards.TryGetValue(id, out leaderboardPm))
        {
            // Inverse of CalcCurKey: for uid 32, section 2 and leaderboard type 3.
            int sectionInt = leaderboardPm.uid % 10;
            int otherInt = leaderboardPm.uid / 10;

            EFightMode fightMode;
            ERankType rankType;
            AdaptUtility.AdaptLeaderboardType((LeaderboardType) otherInt, out fightMode, out rankType);
            
            ERankField rankField = AdaptUtility.AdaptLeaderboardSectionType((LeaderboardSectionType) sectionInt);
          
             RepeatedField<RankDTO> ranks = leaderboardPm.leaderboardData.Ranks;

             int selfUid = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().uid;
             LobbyRankInfo selfLobbyRankInfo = null;
            
            for (int i = 0; i < ranks.Count; i++)
            {
                // Rows are numbered in server order here; the number may change below after
                // sorting.
                LobbyRankInfo rankInfo = Singleton<SmartReferencePool>.instance.Fetch<LobbyRankInfo>(Capacity);
                rankInfo.Adapt(ranks[i], rankType, i + 1);
                rankInfoList.Add(rankInfo);

                if (ranks[i].PlayerUId == selfUid)
                {
                    selfLobbyRankInfo = rankInfo;
                }
            }


            // Host stats come from the currently selected fight mode toggle, not from the
            // fightMode decoded from the key.
            hostRankInfo.Adapt(ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM(), GetHostStat((EFightMode)fightModeGroup.Index), (ERankType)rankTypeGroup.Index, (EFightMode)fightModeGroup.Index);

            ERankField selfRankField = GetHostRankField((EFightMode) fightModeGroup.Index);

            // Host data is merged only when the host's own bracket is the one shown.
            bool isCurRank = selfRankField == rankField;
            //要排序
            if (isCurRank && hostRankInfo.rank > 0)
            {
                //非空 且 可见 进行排序
                if (selfLobbyRankInfo != null)
                {
                    selfLobbyRankInfo.count = hostRankInfo.count;
                    selfLobbyRankInfo.rate = hostRankInfo.rate;
                }
                else
                {
                    //空或者超出那么就创建临时的放进去，其实这种情况应该是服务器数据溢出了，服务器并没有处理
                    if (rankInfoList.Count == 0 || hostRankInfo.count > rankInfoList[rankInfoList.Count-1].count)
                    {
                        selfLobbyRankInfo = Singleton<SmartReferencePool>.instance.Fetch<LobbyRankInfo>(Capacity);
                        selfLobbyRankInfo.CopyFrom(hostRankInfo);
                        rankInfoList.Add(selfLobbyRankInfo);
                    }
                }
                //重排
                rankInfoList.Sort(OnRankListSort);
                //赋值重排序
                for (int i = 0; i < rankInfoList.Count; i++)
                {
                    rankInfoList[i].rank = i + 1;
                }
                //要把大部分的rank赋值成应有的rank
                if (selfLobbyRankInfo != null)
                {
                    hostRankInfo.rank = selfLobbyRankInfo.rank;
                }

                outRoot.SetActiveSafely(false);
            }
            else
            {
                //不排序
                outRoot.SetActiveSafely(true);
                
                RankFieldInfo rankFieldInfo = rankFieldInfos[(int) rankField];
                //先判断没有资格
                bool isShowLimitText = false;
                // For a kill board with a limit of 10 and a host count of 7, the kill limit text
                // is shown; other rank types skip both checks.
                if (rankType == ERankType.Kill)
                {
                    if (hostRankInfo.count < killLimit)
                    {
                        outText.Id = OutKillTextId;
                        isShowLimitText = true;
                    }
                }
                else if (rankType == ERankType.Win)
                {
                    if (hostRankInfo.count < winLimit)
                    {
                        outText.Id = OutWinLimitTextId;
                        isShowLimitText = true;
                    }
                }
                //有资格了
                if (!isShowLimitText)
                {
                    outText.Format(OutTextId, rankFieldInfo.startCount, rankFieldInfo.endCount);
                }
            }

            //更新头部最后刷新
            fightModeGroup.SetHighlight((int)fightMode);
            rankTypeGroup.SetHighlight((int)rankType);
            rankFieldGroup.SetHighlight((int)rankField);

            titleWidget.SetType(rankType);

            hostRankCell.SetCell(hostRankInfo);
        }

        // The panel becomes visible here, after data arrives, not in this class's SetActive
        // override.
        base.SetActive(true);
        
        gridAdapter.Refresh(rankInfoList);
        // Resets the vertical scroll so a new board starts at its top row.
        gridTrans.anchoredPosition = new Vector2(gridTrans.anchoredPosition.x,0);
    }

    /// <summary>
    /// Higher count first, then lower uid: counts 5 and 3 give -1, putting 5 first; equal counts
    /// with uids 10 and 20 put 10 first.
    /// </summary>
    private int OnRankListSort(LobbyRankInfo x, LobbyRankInfo y)
    {
        if (x.count > y.count)
        {
            return -1;
        }
        if (x.count < y.count)
        {
            return 1;
        }
        if (x.uid < y.uid)
        {
            return -1;
        }
        if (x.uid > y.uid)
        {
            return 1;
        }
        return 0;
    }

    
    /// <summary>
    /// Returns every row to the pool before clearing the list.
    /// </summary>
    private void ClearInfoList()
    {
        for (int i = 0; i < rankInfoList.Count; i++)
        {
            rankInfoList[i].Release();
        }
        rankInfoList.Clear();
    }

    private void OnClickCell(int index)
    {
        SendNeedData(false);
    }
    
    /// <summary>
    /// flag false is a user-driven request and opens the waiting panel, closed again by UpdateData
    /// or an MD5 hit; flag true comes from an MD5 mismatch and asks for full data.
    /// </summary>
    private void SendNeedData(bool flag)
    {
        if (!flag)
        {
            WaitingPanel.TryOpen(WaitingID.WaitRankData);
        }
        FetchLeaderboardDataParam fetchLeaderboardDataParam = new FetchLeaderboardDataParam();
        fetchLeaderboardDataParam.LeaderboardType = AdaptUtility.AdaptLeaderboardType((EFightMode)fightModeGroup.Index, (ERankType)rankTypeGroup.Index);
        fetchLeaderboardDataParam.SectionType = AdaptUtility.AdaptLeaderboardSectionType((ERankField)rankFieldGroup.Index);

        fetchLeaderboardDataParam.NeedData = flag;

        Packet packet = Packet.New(ProtocolId.FETCH_LEADERBOARD_DATA, fetchLeaderboardDataParam);
        CtiLobbyClient.instance.Send(packet,true);
    }

    /// <summary>
    /// With leaderboard type 3 and section 2 the key is 32; this relies on section values staying
    /// below ten.
    /// </summary>
    private int CalcCurKey()
    {
        int otherKey = (int)AdaptUtility.AdaptLeaderboardType((EFightMode)fightModeGroup.Index, (ERankType)rankTypeGroup.Index);
        int sectionKey = (int)AdaptUtility.AdaptLeaderboardSectionType((ERankField)rankFieldGroup.Index);
        return otherKey * 10 + sectionKey;
    }

    /// <summary>
    /// Returns the first bracket whose range holds the host's fight count for the mode, or
    /// ERankField.Count when none does.
    /// </summary>
    private ERankField GetHostRankField(EFightMode fightMode)
    {
        PlayerTotalStatDTO playerTotalStatDto = GetHostStat(fightMode);
        int fightCount = playerTotalStatDto.FightCount;
        for (int i = 0; i < rankFieldInfos.Length; i++)
        {
            if (rankFieldInfos[i].IsInField(fightCount))
            {
                return rankFieldInfos[i].rankField;
            }
        }
        return ERankField.Count;
    }

    /// <summary>
    /// Returns null for any fight mode other than Solo, Team2 or Team4.
    /// </summary>
    public PlayerTotalStatDTO GetHostStat(EFightMode fightMode)
    {
        PlayerPM playerPm = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        switch (fightMode)
        {
            case EFightMode.Solo:
                return playerPm.soloStat;
            case EFightMode.Team2:
                return playerPm.team2Stat;
            case EFightMode.Team4:
                return playerPm.team4Stat;
        }
        return null;
    }
    
    /// <summary>
    /// Showing selects the host's own bracket in the field toggles; with no matching bracket it
    /// requests the current selection instead. The base panel is only shown later by UpdateData.
    /// </summary>
    public override void SetActive(bool isActive)
    {
        if (isActive)
        {
            ERankField field = GetHostRankField((EFightMode) fightModeGroup.Index);
            if (field != ERankField.Count)
            {
                rankFieldGroup.Index = (int) field;
            }
            else
            {
                SendNeedData(false);
            }
        }
        else
        {
            base.SetActive(false);
        }
    }

    class RankFieldInfo
    {
        public int startCount;
        public int endCount;
        public ERankField rankField;

        public RankFieldInfo(ERankField rankField,int startCount,int endCount)
        {
            this.rankField = rankField;
            this.startCount = startCount;
            this.endCount = endCount;
        }

        /// <summary>
        /// Start is exclusive, end inclusive: for 10 to 50, a count of 10 is out, 11 and 50 are in.
        /// </summary>
        public bool IsInField(int count)
        {
            return count > startCount && count <= endCount;
        }
    }
}
