/*
 * Shows a marker where a player died and hides it in any other state. OnPlayerUpdate starts it
 * hidden. Proxy bubble events for this player then call UpdateWidget. UpdateWidget reads the
 * remote state and positions the mark from the player entity's world position. A player missing
 * from remotePlayers or failing IsPlayerValid leaves the mark unchanged.
 */
using Chiji.Game.Player;
using Chiji.Gameplay.Utilities;
using Chiji.Util;
using UnityEngine;

public class BattleMapDeadSignalMark : BattleMapBaseSignalMark
{
    protected override void RegisterListener()
    {
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)EProtoDef.PROTO_RemoteFightPlayerPM].BubbleEventHandler += OnPlayerStateChanged;

        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)EProtoDef.PROTO_RemoteFightPlayerPM].BubbleEventHandler -= OnPlayerStateChanged;

        base.RemoveListener();
    }

    private void OnPlayerStateChanged(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
    {
        var playerId = bubbleevent.curs[0];
        if (playerId == this.playerId)
        {
            UpdateWidget();
        }
    }

    private void UpdateWidget()
    {
        Chiji.cache.proxy_model.RemoteFightPlayerPM remotePlayer;
        var player       = CtiPlayerManager.instance.GetPlayer(playerId);

        if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(playerId, out remotePlayer) && CtiUtility.IsPlayerValid(player))
        {
            if (remotePlayer.playerState == (int)EPlayerState.E_PLAYER_ST_DEAD)
            {
                if (mapConfig != null)
                {
                    SetActive(true);
                    // World x and z map to canvas x and y; for example, scale2Canvas 0.1 with
                    // position (500,10,300) gives (50,30), and height is ignored.
                    var pos = player.playerEntity.cachedTrans.position;
                    rectTrans.anchoredPosition = new Vector2(mapConfig.scale2Canvas * pos.x, mapConfig.scale2Canvas * pos.z);
                }
            }
            else
            {
                SetActive(false);
            }
        }
    }

    protected override void OnPlayerUpdate()
    {
        SetActive(false);
        base.OnPlayerUpdate();
    }
}
