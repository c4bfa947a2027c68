/*
 * Shows one team member's status by activating exactly one child of its inventory, chosen by the
 * Alive, Titan or Dead index. SetPlayer stores the id and refreshes at once. Later refreshes come
 * from battle start, player state change events, titan drive state events, and proxy model updates
 * at index 22010 whose first current value matches the stored id. Each trigger recomputes the
 * whole state from the player manager and the fight scene proxy model, not from the event
 * arguments.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Player;
using Chiji.Network;
using Chiji.cache.proxy_model;
using UnityEngine.EventSystems;
using Chiji.Util;

public class BattleTitanTeamMemberCell : UIComponent
{
    GameObjectInventory stateInventory;
    int playerId;

    enum EState
    {
        Alive,
        Titan,
        Dead
    }

    protected override bool Init()
    {
        stateInventory = GetComponent<GameObjectInventory>();
        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener(EventID.Battle_Start, OnBattleStart);
        EventManager.instance.RegisterListener<int, int>(EventID.Actor_PlayerState_Changed, OnPlayerStateChanged);
        EventManager.instance.RegisterListener<int, int, bool>(EventID.Actor_Titan_DriveState_Update, OnTitanStateChanged);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22010].BubbleEventHandler += OnPlayerStateUpdate;
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener(EventID.Battle_Start, OnBattleStart);
        EventManager.instance.RemoveListener<int, int>(EventID.Actor_PlayerState_Changed, OnPlayerStateChanged);
        EventManager.instance.RemoveListener<int, int, bool>(EventID.Actor_Titan_DriveState_Update, OnTitanStateChanged);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22010].BubbleEventHandler -= OnPlayerStateUpdate;
        base.RemoveListener();
    }

    void OnPlayerStateChanged(int playerId, int playerState)
    {
        if (playerId == this.playerId)
            UpdatePlayerState();
    }

    void OnTitanStateChanged(int playerId, int titanId, bool playerState)
    {
        if (playerId == this.playerId)
            UpdatePlayerState();
    }

    void OnBattleStart()
    {
        // When the host's team has more than one member, a hide flag for the RushQTE widget is
        // broadcast. Each cell instance that receives Battle_Start repeats this broadcast.
        if (ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers.Count > 1)
            EventManager.instance.BroadCast<int, bool>(EventID.Battle_Widget_HideFlag, (int)EBattleWidgetHide.RushQTE, true);
        UpdatePlayerState();
    }

    void OnPlayerStateUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        // curs[0] is treated as the updated player's id, and updates for any other id are ignored.
        if (bubbleevent.curs[0] == playerId)
        {
            UpdatePlayerState();
        }
    }

    void UpdatePlayerState()
    {
        // Alive is the fallback. An invalid player, a missing remote model entry, a null entity,
        // or any entity state other than dead all leave it unchanged.
        EState state = EState.Alive;
        RemoteFightPlayerPM pm;
        CtiPlayerHandle player = CtiPlayerManager.instance.GetPlayer(playerId);
        if (CtiUtility.IsPlayerValid(player) && ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(playerId, out pm))
        {
            // An active spawned titan outranks the entity state, so a driving player shows Titan
            // even if the entity reports dead.
            if (pm.spawnTitan.isActive)
            {
                state = EState.Titan;
            }
            else if (player.playerEntity != null)
            {
                switch (player.playerEntity.playerState)
                {
                    case EPlayerState.E_PLAYER_ST_STAND:
                        break;
                    case EPlayerState.E_PLAYER_ST_DEAD:
                        state = EState.Dead;
                        break;
                }
            }
        }
        ChangeState(state);
    }

    void ChangeState(EState state)
    {
        // The child index is matched against the enum value. For example, Dead (2) activates child
        // 2 and deactivates children 0 and 1, and any children past index 2 are never shown.
        for (int i = 0; i < stateInventory.Count; i++)
        {
            stateInventory.Get(i).SetActiveSafely(i == (int)state);
        }
    }

    public void SetPlayer(int playerId)
    {
        // playerId has to be set before the refresh, because UpdatePlayerState reads it and every
        // handler filters on it.
        this.playerId = playerId;
        UpdatePlayerState();
    }
}
