/*
 * Spectator controls for a player whose team is still fighting. The Watch_Next_Teammate event
 * shows the widget, turns on watching and moves to the next living teammate. The previous and next
 * buttons cycle through CtiPlayerManager's TeamMemberList the same way. A teammate's death while
 * watching moves the view on, or opens settlement if nobody is left. Each switch happens in Watch,
 * which points the battle camera at the teammate, sends a WatchFight packet and broadcasts the new
 * host player. watchIndex and watchPlayer carry the current choice between these handlers.
 */
namespace Chiji
{
    using Chiji.cache.proxy_model;
    using Chiji.Game.Player;
    using Chiji.Gameplay.UI;
    using Chiji.Gameplay.Utilities;
    using Chiji.Network;
    using Io.Dranonix.ChijiProtocol.Pb;
    using UnityEngine;

    public class BattleWatchConsoleWidget : UIComponent
    {
        /// <summary>
        /// Values are cast to int as slots in the GameObjectInventory, so their order must match
        /// the inventory's entries.
        /// </summary>
        public enum EWidget
        {
            PreBtn,
            NextBtn,
            QuitBtn,
        }

        private GameObject preBtn;
        private GameObject nextBtn;

        /// <summary>
        /// watchIndex is a position in TeamMemberList. watchPlayer is the member found there when
        /// it was chosen, which lets OnActorDead notice that the list has changed.
        /// </summary>
        private int watchIndex;
        private bool isStartWatch; //first watch,start renew
        private CtiPlayerHandle watchPlayer;

        protected override bool Init()
        {
            var gOInventory = GetComponent<GameObjectInventory>();
            preBtn = gOInventory.Get((int)EWidget.PreBtn);
            nextBtn = gOInventory.Get((int)EWidget.NextBtn);
            var quitBtn = gOInventory.Get((int)EWidget.QuitBtn);

            UIEventListener.Get(preBtn).SetEvent(UIEventType.PointerClick, OnPreBtnClicked);
            UIEventListener.Get(nextBtn).SetEvent(UIEventType.PointerClick, OnNextBtnClicked);
            UIEventListener.Get(quitBtn).SetEvent(UIEventType.PointerClick, OnQuitBtnClicked);

            return base.Init();
        }

        protected override void RegisterListener()
        {
            // Listeners must be removed with the same generic type in RemoveListener, or the
            // Actor_Dead handler stays registered.
            Singleton<EventManager>.instance.RegisterListener<int>(EventID.Actor_Dead, OnActorDead);
            Singleton<EventManager>.instance.RegisterListener(EventID.Watch_Next_Teammate, OnWatchNextTeammate);
            base.RegisterListener();
        }

        protected override void RemoveListener()
        {
            Singleton<EventManager>.instance.RemoveListener<int>(EventID.Actor_Dead, OnActorDead);
            Singleton<EventManager>.instance.RemoveListener(EventID.Watch_Next_Teammate, OnWatchNextTeammate);
            base.RemoveListener();
        }

        private void OnActorDead(int playerId)
        {
            // Deaths are ignored until OnWatchNextTeammate has run, and for players not in the
            // proxy model's teamMembers.
            if (!isStartWatch || !Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers.Contains(playerId))
            {
                // not watching or not teammate died
                return;
            }

            // If the list shrank or the slot now holds someone else, the index is set to Count -
            // 1, so the search below starts at 0. With 4 members, watchIndex becomes 3 and the
            // first step gives (3 + 1) % 4 = 0.
            if (watchIndex >= Singleton<CtiPlayerManager>.instance.TeamMemberList.Count ||
                Singleton<CtiPlayerManager>.instance.TeamMemberList[watchIndex] != watchPlayer)
            {
                // reset watch index for team changed
                watchIndex = Singleton<CtiPlayerManager>.instance.TeamMemberList.Count - 1;
                watchPlayer = null;
            }
            // A still-living watched player keeps the view; only a dead or missing one triggers a
            // new search.
            if (watchPlayer == null || watchPlayer.playerEntity == null || watchPlayer.playerEntity.playerState == ECombatEntityState.Dead)
            {// cur watching player dead
                bool foundTarget = false;
                // Each member is tried at most once, starting after the current index, so the
                // current slot is checked last.
                for (int i = 0; i < Singleton<CtiPlayerManager>.instance.TeamMemberList.Count; ++i)
                {
                    watchIndex = (watchIndex + 1) % Singleton<CtiPlayerManager>.instance.TeamMemberList.Count;
                    if (Watch(watchIndex))
                    {
                        foundTarget = true;
                        break;
                    }
                }
                if (!foundTarget)
                {
                    // No living teammate remains, so the view ends in settlement.
                    Singleton<EventManager>.instance.BroadCast(EventID.SettlementPanel_Opened);
                }
            }
        }

        private void OnWatchNextTeammate()
        {
            for (int i = 0; i < Singleton<CtiPlayerManager>.instance.TeamMemberList.Count; ++i)
            {
                watchIndex = (watchIndex + 1) % Singleton<CtiPlayerManager>.instance.TeamMemberList.Count;
                if (Watch(watchIndex))
                {
                    break;
                }
            }
            // The widget is shown and watching starts even when no living teammate was found.
            SetActive(true);
            isStartWatch = true;
            Singleton<EventManager>.instance.BroadCast(EventID.Battle_Widget_HideFlag, (int)EBattleUIWidgetType.OutsightFlag, true);
        }

        private void OnPreBtnClicked(UIEvent e)
        {
            for (int i = 0; i < Singleton<CtiPlayerManager>.instance.TeamMemberList.Count; ++i)
            {
                // Count is added before the modulo because C# % keeps the sign of a negative
                // operand. With Count 3 and watchIndex 0, (0 - 1 + 3) % 3 = 2.
                watchIndex = (watchIndex - 1 + Singleton<CtiPlayerManager>.instance.TeamMemberList.Count) % Singleton<CtiPlayerManager>.instance.TeamMemberList.Count;
                if (Watch(watchIndex))
                {
                    break;
                }
            }
        }

        private void OnNextBtnClicked(UIEvent e)
        {
            for (int i = 0; i < Singleton<CtiPlayerManager>.instance.TeamMemberList.Count; ++i)
            {
                watchIndex = (watchIndex + 1) % Singleton<CtiPlayerManager>.instance.TeamMemberList.Count;
                if (Watch(watchIndex))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns false without changing state for an out-of-range index, a null member, or a
        /// member with no entity or a Dead one.
        /// </summary>
        private bool Watch(int index)
        {
            if (index >= Singleton<CtiPlayerManager>.instance.TeamMemberList.Count)
            {
                return false;
            }
            var cur = Singleton<CtiPlayerManager>.instance.TeamMemberList[index];
            if (cur != null && cur.playerEntity != null && cur.playerEntity.playerState != ECombatEntityState.Dead)
            {
                watchPlayer = cur;
                // The camera is given its target before it switches to the Watch state.
                Singleton<CameraSystem>.instance.battleCamera.Watch(cur.playerEntity.playerController, false);
                Singleton<CameraSystem>.instance.battleCamera.ChangeState(ECameraStateType.Watch);
                SendWatch(cur.uid);
                Singleton<EventManager>.instance.BroadCast(EventID.Battle_SetHostPlayer, cur.uid);
                return true;
            }
            else
            {
                return false;
            }
        }

        private void SendWatch(int uid)
        {
            // The server is told which player uid is now being watched.
            var packet = Packet.New((ushort)MsgType.WatchFight, new WatchFightParam()
            {
                PlayerUId = uid,
            });
            CtiBaseNetworkClient<CtiAsyncClient>.instance.Send(packet, true, null);
        }

        private void OnQuitBtnClicked(UIEvent e)
        {
            // Quitting only broadcasts Settlement_Quit and leaves the watch state as it is.
            Singleton<EventManager>.instance.BroadCast(EventID.Settlement_Quit);
        }
    }
}
