/*
 * Turns battle sync data into map and team events through EventManager. Init hooks bubble handlers
 * for proxy-model events 22088 and 22133, which carry mark and safe-zone updates, and Uninit
 * removes the same two, so the calls must be paired or each broadcast fires twice. UpdateLogic,
 * polled each frame, rebroadcasts every remote player's cursor position and heading. Map positions
 * are world x and z divided by GlobalDefine.SceneLandSize.
 */
using UnityEngine;
using Chiji.cache.proxy_model;
using Chiji.Game;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.Network;
using Io.Dranonix.ChijiProtocol.Pb;

public class BattleSignalSystem
{
    public BattleSignalSystem()
    {

    }

    public void Init()
    {
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22088].BubbleEventHandler += OnMarkUpdate;

        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22133].BubbleEventHandler += OnRetreatPointUpdate;
    }

    public void Uninit()
    {
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22088].BubbleEventHandler -= OnMarkUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22133].BubbleEventHandler -= OnRetreatPointUpdate;
    }

    /// <summary>
    /// Uses the safe-zone DTO carried in the event itself and normalises its centre to map space,
    /// so a centre x of 400 on a land size x of 800 becomes 0.5.
    /// </summary>
    void OnRetreatPointUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        SafeZoneDTO safezone = (SafeZoneDTO)bubbleevent.updateObj;

        Singleton<EventManager>.instance.BroadCast<Vector2>(EventID.BattleMap_SafeSignal_Draw, new Vector2(safezone.SafeZoneCenterX / GlobalDefine.SceneLandSize.x, safezone.SafeZoneCenterZ / GlobalDefine.SceneLandSize.y));
    }

    /// <summary>
    /// Ignores the event payload and reads the latest mark from the fight scene proxy model; a mark
    /// type not listed in the switch produces no broadcast at all.
    /// </summary>
    void OnMarkUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        PlayerMarkDTO markMsg = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().mark;
        int playerId = markMsg.PlayerUId;
        switch ((ESignalBtnType)markMsg.MarkType)
        {
            // A plain map signal only draws a marker and, unlike the other cases, sends no team
            // notification.
            case ESignalBtnType.MapSignal:
                Singleton<EventManager>.instance.BroadCast<int, Vector2>(EventID.BattleMap_ClickableSignal_Draw, playerId, new Vector2(markMsg.X, markMsg.Y));
                break;
            case ESignalBtnType.Alarm:
                Singleton<EventManager>.instance.BroadCast<int, Vector2, int>(EventID.BattleMap_WarnSignal_Draw, playerId, new Vector2(markMsg.X, markMsg.Y), markMsg.Dir);
                TeamNotify(playerId, ESignalMarkType.Alarm, 0);
                break;

            case ESignalBtnType.Flee:
                // Flee and Follow share one cursor-changed event and differ only in the cursor
                // code, 1 or 2, which is also the notification's extra value.
                Singleton<EventManager>.instance.BroadCast<int, int>(EventID.BattleMap_CursorType_Changed, playerId, 1);
                TeamNotify(playerId, ESignalMarkType.Cursor, 1);
                break;
            case ESignalBtnType.Follow:
                Singleton<EventManager>.instance.BroadCast<int, int>(EventID.BattleMap_CursorType_Changed, playerId, 2);
                TeamNotify(playerId, ESignalMarkType.Cursor, 2);
                break;
            case ESignalBtnType.Item:
                Singleton<EventManager>.instance.BroadCast<int, Vector2, int>(EventID.BattleMap_ItemSignal_Draw, playerId, new Vector2(markMsg.X, markMsg.Y), markMsg.Dir);
                // For items the mark's Dir is passed on as the notification's extra value, where
                // Alarm sends 0.
                TeamNotify(playerId, ESignalMarkType.Item, markMsg.Dir);
                break;
        }
    }

    /// <summary>
    /// Only marks from a player other than the host raise a team notice, so the host's own marks
    /// update the map silently.
    /// </summary>
    void TeamNotify(int playerId, ESignalMarkType markType, int extra)
    {
        if (playerId != Singleton<CtiPlayerManager>.instance.HostPlayerID)
        {
            Singleton<EventManager>.instance.BroadCast<int, int, int>(EventID.BattleTeamNotify, (int)markType, playerId, extra);
        }
    }

    public void UpdateLogic(float deltaTime)
    {
        //所有玩家实时位置刷新
        foreach (var pair in Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers)
        {
            int playerId = pair.Key;
            CtiPlayerHandle player = Singleton<CtiPlayerManager>.instance.GetPlayer(playerId);

            // Both stay zero for an invalid player, who is still broadcast at the map origin with
            // heading 0.
            Vector3 position = Vector3.zero;
            Vector3 eAngle = Vector3.zero;

            if (Chiji.Util.CtiUtility.IsPlayerValid(player))
            {
                position = player.playerEntity.entityHandler.transform.position;
                eAngle = player.playerEntity.entityHandler.transform.eulerAngles;

                ActionPoint actPoint = (player.entityActivity as CtiAbstractActivity).ActionPointer();
                // An action point owned by an ActorEntityWrapper takes the owner's cached
                // transform when it exists, otherwise the player's own transform stays; the
                // airplane case is checked only when there is no such action point.
                if (actPoint != null && actPoint.Owner != null && actPoint.Owner is ActorEntityWrapper)
                {
                    if (actPoint.Owner.master.cachedTrans != null)
                    {
                        position = actPoint.Owner.master.cachedTrans.position;
                        eAngle = actPoint.Owner.master.cachedTrans.eulerAngles;
                    }
                }
                else if (player.playerEntity.gameState == GlobalDefine.kPlayerInitState &&
                    CtiGameplayFramework.instance.m_airplane != null &&
                    CtiGameplayFramework.instance.m_airplane.transform != null)
                {
                    position = CtiGameplayFramework.instance.m_airplane.transform.position;

                    // During the initial airplane state the host's heading follows the battle
                    // camera, while other players take the airplane's heading.
                    if (player.isHost)
                    {
                        eAngle = Singleton<CameraSystem>.instance.battleCamera.transform.eulerAngles;
                    }
                    else
                    {
                        eAngle = CtiGameplayFramework.instance.m_airplane.transform.eulerAngles;
                    }
                }
            }

            Vector2 realPosition = new Vector2(position.x / GlobalDefine.SceneLandSize.x, position.z / GlobalDefine.SceneLandSize.y);

            // The yaw is negated and truncated to int, so an eulerAngles.y of 90.7 is sent as -90.
            Singleton<EventManager>.instance.BroadCast<int, Vector2, int>(EventID.BattleMap_CursorSignal_Update, playerId, realPosition, -(int)eAngle.y);
        }
    }
}
