/*
 * Tracks teammates' kill counts and deaths during a match, and shows the settlement once the
 * server reports the result. Init copies each remote player listed in the host's teamMembers into
 * playerMap and subscribes five proxy-model handlers. Uninit releases those records and
 * unsubscribes the same handlers, so the two calls must be paired. A result for the current scene
 * ends the game and starts a 3-second delay, which UpdateLogic advances each frame before creating
 * the panel. Final rank and coins arrive separately through the amend event, and TryFinalSettle
 * acts once both the panel and a positive rank exist, in either order.
 */
using System;
using System.Collections.Generic;
using Chiji.cache.proxy_model;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;

/// <summary>
/// Settlement System
/// </summary>
public class SettlementSystem
{
    /// <summary>
    /// UpdateLogic waits this long, written there as the literal 3f, before opening the panel.
    /// </summary>
    private const float delayShowTime = 3f;

    private float curTime;

    private bool isStart;

    /// <summary>
    /// Normal-mode panel, held from its creation until the final settle. It is cleared afterwards
    /// so FinalSettle runs only once.
    /// </summary>
    private SettlementPanel settlementPanel;

    /// <summary>
    /// -1 means no amended rank has arrived yet. TryFinalSettle needs a value above 0.
    /// </summary>
    private int teamRank = -1;

    private int amendCoin;

    private bool isTitanMode;

    /// <summary>
    /// Keyed by player uid. Dictionary.Add throws on a repeated key, so Init must not run twice
    /// without Uninit in between.
    /// </summary>
    private Dictionary<int, SettlementPlayer> playerMap = new Dictionary<int, SettlementPlayer>();

    public void Init()
    {
        foreach (KeyValuePair<int, RemoteFightPlayerPM> item in Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers)
        {
            if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers.Contains(item.Key))
            {
                SettlementPlayer settlementPlayer = Singleton<SmartReferencePool>.instance.Fetch<SettlementPlayer>(32, 4);
                settlementPlayer.Adapt(item.Value);
                this.playerMap.Add(item.Key, settlementPlayer);
            }
        }
        // Each handler added here is removed in Uninit under the same event id.
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22134].BubbleEventHandler += OnTitanResultUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22054].BubbleEventHandler += OnResultUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22106].BubbleEventHandler += OnAmendUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22030].BubbleEventHandler += OnRemoteKillCountChanged;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22010].BubbleEventHandler += OnPlayerState;
    }

    public void Uninit()
    {
        // Resets rank, panel and timer state so a later Init starts clean.
        this.teamRank = -1;
        this.settlementPanel = null;
        this.isStart = false;
        foreach (KeyValuePair<int, SettlementPlayer> item in this.playerMap)
        {
            item.Value.Release();
        }
        this.playerMap.Clear();
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22134].BubbleEventHandler -= OnTitanResultUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22054].BubbleEventHandler -= OnResultUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22106].BubbleEventHandler -= OnAmendUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22030].BubbleEventHandler -= OnRemoteKillCountChanged;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22010].BubbleEventHandler -= OnPlayerState;
    }

    private void OnRemoteKillCountChanged(ProxyModelUpdateEvent bubbleevent)
    {
        // The first entry of curs is taken as the uid. The kill count is re-read from the remote
        // player model, and non-teammates are ignored.
        int num = bubbleevent.curs[0];
        if (this.playerMap.TryGetValue(num, out var value))
        {
            if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(num, out var value2))
            {
                value.killCount = value2.killCount;
            }
        }
    }

    private void OnPlayerState(ProxyModelUpdateEvent bubbleevent)
    {
        int num = bubbleevent.curs[0];
        RemoteFightPlayerPM remoteFightPlayerPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers[num];
        // playerState 0 marks the teammate dead. Nothing in this class sets isDead back to false.
        if (remoteFightPlayerPM.playerState == 0 && this.playerMap.TryGetValue(num, out var value))
        {
            value.isDead = true;
        }
    }

    private void OnTitanResultUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        if (!Chiji.Util.CtiUtility.IsTitanMode())
        {
            UnityEngine.Debug.LogError((object)"Error: Receive Titan Result in Normal Mode");
        }
        else
        {
            UnityEngine.Debug.LogError((object)"SettlementPanel::::OnTitanResultUpdate");
            MonoSingleton<CtiSequence>.instance.SequenceStopCorountine();
            long result = 0L;
            long sceneUUId = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().titanResult.SceneUUId;
            // The result is accepted only if the scene id string parses as a long equal to the
            // result's SceneUUId. "12345" against 12345 passes; a mismatch or unparsable string is
            // logged and ignored.
            if (long.TryParse(Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().sceneUUId, out result) && result == sceneUUId)
            {
                Chiji.Game.CtiGameplayFramework.instance.isGameEnd = true;
                Singleton<EventManager>.instance.BroadCast(EventID.EVT_FIGHT_RESULT);
                MonoSingleton<UserStatData>.instance.Upload();
                // Sends a zero move vector so the host stops moving before the battle UI closes.
                Singleton<CtiCommoncmd>.instance.SendMove(UnityEngine.Vector2.zero);
                Singleton<EventManager>.instance.BroadCast(EventID.Battle_Stop_AutoRun);
                Singleton<EventManager>.instance.BroadCast(EventID.Battle_MainClose);
                Singleton<UIWindowManager>.instance.CloseAllWindow("Exporter/UI/Battle/Prefab/BattleMainPanel_Titan");
                Singleton<EventManager>.instance.BroadCast(EventID.Settlement_Ready);
                // Arms the delay. UpdateLogic creates the Titan panel once curTime passes 3
                // seconds.
                this.isStart = true;
                this.curTime = 0f;
                this.isTitanMode = true;
            }
            else
            {
                UnityEngine.Debug.LogError((object)("SettlementPanel::::OnResultUpdate::::::Failded " + sceneUUId + ", " + Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().sceneUUId));
            }
        }
    }

    private void OnResultUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        if (Chiji.Util.CtiUtility.IsTitanMode())
        {
            UnityEngine.Debug.LogError((object)"Error: Receive Normal Result in Titan Mode");
        }
        else
        {
            UnityEngine.Debug.LogError((object)"SettlementPanel::::OnResultUpdate");
            long result = 0L;
            long sceneUUId = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().result.SceneUUId;
            if (long.TryParse(Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().sceneUUId, out result) && result == sceneUUId)
            {
                Chiji.Game.CtiGameplayFramework.instance.isGameEnd = true;
                Singleton<EventManager>.instance.BroadCast(EventID.EVT_FIGHT_RESULT);
                MonoSingleton<UserStatData>.instance.Upload();
                Singleton<CtiCommoncmd>.instance.SendMove(UnityEngine.Vector2.zero);
                Singleton<EventManager>.instance.BroadCast(EventID.Battle_Stop_AutoRun);
                Singleton<UIWindowManager>.instance.CloseAllWindow("Exporter/UI/Battle/Prefab/BattleMainPanel", "Exporter/UI/Battle/Prefab/TeamNamePanel", "Exporter/UI/Battle/Prefab/BattleTopPanel");
                Singleton<EventManager>.instance.BroadCast(EventID.Settlement_Ready);
                this.isStart = true;
                this.curTime = 0f;
                // Arms the delay for the normal panel, which UpdateLogic fills from playerMap.
                this.isTitanMode = false;
            }
            else
            {
                UnityEngine.Debug.LogError((object)("SettlementPanel::::OnResultUpdate::::::Failded " + sceneUUId + ", " + Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().sceneUUId));
            }
        }
    }

    private void OnAmendUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        // Amended results are handled only outside Titan mode.
        if (Chiji.Util.CtiUtility.IsTitanMode())
        {
            UnityEngine.Debug.LogError((object)"Error: Receive Normal Result in Titan Mode");
            return;
        }
        Io.Dranonix.ChijiProtocol.Pb.FightAmendResultDTO resultAmend = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().resultAmend;
        long result = 0L;
        if (long.TryParse(Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().sceneUUId, out result) && result == resultAmend.SceneUUId)
        {
            if (Chiji.Util.CtiUtility.IsTitanMode())
            {
                Chiji.Game.CtiGameplayFramework.instance.isGameEnd = true;
                Singleton<EventManager>.instance.BroadCast(EventID.EVT_FIGHT_RESULT);
                MonoSingleton<UserStatData>.instance.Upload();
                Singleton<EventManager>.instance.BroadCast(EventID.Settlement_Ready);
                this.isStart = true;
                this.curTime = 0f;
                this.isTitanMode = false;
            }
            // If the panel already exists, this settles immediately. Otherwise UpdateLogic calls
            // TryFinalSettle again after creating the panel.
            this.amendCoin = resultAmend.AmendCash2;
            this.teamRank = resultAmend.EndRank;
            TryFinalSettle();
        }
    }

    public void UpdateLogic(float deltaTime)
    {
        if (this.isStart)
        {
            this.curTime += deltaTime;
            // The comparison is strictly greater. With deltaTime 0.5, the seventh call reaches 3.5
            // and opens the panel, while the sixth, at exactly 3.0, does not.
            if (!(this.curTime > 3f))
            {
                return;
            }
            if (this.isTitanMode)
            {
                // The Titan panel is not kept in settlementPanel, so TryFinalSettle never acts on
                // it.
                TitanSettlementPanel.CreateWindow();
            }
            else
            {
                this.settlementPanel = SettlementPanel.CreateWindow();
                this.settlementPanel.ShowResult(this.playerMap);
                // Covers the case where the amended rank arrived during the delay.
                TryFinalSettle();
            }
            // Cleared so the panel is created only once per result.
            this.isStart = false;
        }
    }

    private void TryFinalSettle()
    {
        // Both conditions are required. Resetting the panel and rank afterwards turns later calls
        // into no-ops until a new panel and rank are set.
        if ((UnityEngine.Object)this.settlementPanel != (UnityEngine.Object)null && this.teamRank > 0)
        {
            this.settlementPanel.SetActive(true);
            this.settlementPanel.FinalSettle(this.teamRank, this.amendCoin, this.playerMap);
            this.settlementPanel = null;
            this.teamRank = -1;
        }
    }
}
