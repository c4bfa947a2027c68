/*
 * Builds the titan-mode battle HUD by attaching and initializing five child widgets at fixed
 * inventory slots: titan button, team info, health, reload button and weapons. Health follows the
 * host player id. Weapons follow the player entity of the titan the host spawned, looked up
 * through the host's remote-player proxy model.
 */
namespace Chiji
{
    using Chiji.cache.proxy_model;
    using Chiji.Game.Player;
    using Chiji.Game.Weapon;
    using Chiji.Gameplay.UI;
    using Chiji.Gameplay.Utilities;
    using Chiji.Network;
    using Chiji.Util;
    using Io.Dranonix.ChijiProtocol.Pb;
    using UnityEngine;

    /// <summary>
    /// titan battle widget.
    /// </summary>
    public class BattleTitanWidget : UIComponent
    {
        /// <summary>
        /// The values are slot indices in the GameObjectInventory, so their order must match the
        /// prefab's slots.
        /// </summary>
        private enum EWidget
        {
            TitanBtn,
            BattleInfo,
            HpWidget,
            ReloadBtn,
            Weapons,
        }

        protected override bool Init()
        {
            var gOInventory = GetComponent<GameObjectInventory>();
            // titan btn
            var titanBtn = gOInventory.AddComponent<BattleTitanBtn>((int)EWidget.TitanBtn);
            titanBtn.Initialize(m_window);
            // team info
            var battleInfo = gOInventory.AddComponent<BattleTitanTeamWidget>((int)EWidget.BattleInfo);
            battleInfo.Initialize(m_window);
            // health
            var healthWidget = gOInventory.AddComponent<BattleTitanHpWidget>((int)EWidget.HpWidget);
            healthWidget.Initialize(m_window);
            // The health widget tracks the host player id, not the titan.
            healthWidget.SetPlayer(Singleton<CtiPlayerManager>.instance.HostPlayerID);
            // reload btn
            var reloadBtn = gOInventory.AddComponent<TitanReloadBtn>((int)EWidget.ReloadBtn);
            reloadBtn.Initialize(m_window);
            // weapons widget
            var weaponsWidget = gOInventory.AddComponent<BattleTitanWeaponsWidget>((int)EWidget.Weapons);
            weaponsWidget.Initialize(m_window);
            RemoteFightPlayerPM remoteplayerPm = null;
            if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(
                Singleton<CtiPlayerManager>.instance.HostPlayerID, out remoteplayerPm))
            {
                // The weapons shown are those of the spawned titan's player entity. If the host is
                // not in remotePlayers, SetPlayer is never called.
                weaponsWidget.SetPlayer(Singleton<CtiPlayerManager>.instance.GetPlayer(remoteplayerPm.spawnTitan.uid));
            }
            return base.Init();
        }
    }
}
