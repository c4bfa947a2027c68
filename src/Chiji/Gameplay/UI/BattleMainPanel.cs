/*
 * Builds the main battle HUD window and its child widgets, and shows or hides the panel in
 * response to global events. CreateWindow picks the Titan or the normal prefab, attaches this
 * component and initializes it. Init then adds the mini map, the big map and the console widgets
 * at their inventory slots. Update drives UpdateLogic on both maps every frame while the host
 * player is valid.
 */
using UnityEngine;
using Chiji.Gameplay.Utilities;
using Chiji.Util;
using UnityEngine.UI;

namespace Chiji.Gameplay.UI
{
    public class BattleMainPanel : UIComponent
    {
        public const string c_windowPath = "Exporter/UI/Battle/Prefab/BattleMainPanel";
        public const string c_windowPath_Titan = "Exporter/UI/Battle/Prefab/BattleMainPanel_Titan";
        private ShoutPanel shoutPanel;
        private AutoParachuteUI autoPara;

        /// <summary>
        /// Slot 0 is the MiniMap and slot 1 the BigMap. Update and OnSettlementReady index them
        /// directly, so Init must fill both.
        /// </summary>
        private BattleMap[] maps = new BattleMap[2];

        public enum EWidget
        {
            CrossHair = 0,
            HitEffectRoot,
            JoystickRoot,
            MonitorRoot,
            BattleRoot,
            AirRoot,
            WatchRoot,
            TalkRoot,
            DriveRoot,
            MiniMap,
            BigMap,
            NormalRoot,
        }

        /// <summary>
        /// Titan mode gets its own prefab. The window comes from UIWindowManager, and this
        /// component is added to the window's root before Initialize runs.
        /// </summary>
        public static BattleMainPanel CreateWindow()
        {
            string path;
            if (CtiUtility.IsTitanMode())
            {
                path = c_windowPath_Titan;
            }
            else
            {
                path = c_windowPath;
            }
            UIWindow win = UIWindowManager.instance.CreateWindow(path, false);
            BattleMainPanel ret = win.gameObject.AddComponent<BattleMainPanel>();
            ret.Initialize(win);
            return ret;
        }

        protected override bool Init()
        {

            var inv = GetComponent<GameObjectInventory>();

            // Each widget is added at the inventory slot named by EWidget and initialized with the
            // same window as this panel.
            maps[0] = inv.AddComponent<MiniMap>((int)EWidget.MiniMap);
            maps[0].InitializeSafely(m_window);
            BigMap bigMap = inv.AddComponent<BigMap>((int)EWidget.BigMap);
            maps[1] = bigMap;
            maps[1].InitializeSafely(m_window);

            //受击效果
            BattleOnHitEffectWidget battleOnHitWidget = inv.AddComponent<BattleOnHitEffectWidget>((int)EWidget.HitEffectRoot);
            battleOnHitWidget.InitializeSafely(m_window);

            //摇杆（左下）
            BattleJoystickWidget battleJoystickWidget = inv.AddComponent<BattleJoystickWidget>((int)EWidget.JoystickRoot);
            battleJoystickWidget.InitializeSafely(m_window);

            BattleMonitorWidget battleMonitorWidget = inv.AddComponent<BattleMonitorWidget>((int)EWidget.MonitorRoot);
            battleMonitorWidget.InitializeSafely(m_window);

            BattleAirConsoleWidget battleAirConsoleWidget = inv.AddComponent<BattleAirConsoleWidget>((int)EWidget.AirRoot);
            battleAirConsoleWidget.InitializeSafely(m_window);

            BattleWatchConsoleWidget battleWatchConsoleWidget = inv.AddComponent<BattleWatchConsoleWidget>((int)EWidget.WatchRoot);
            battleWatchConsoleWidget.InitializeSafely(m_window);

            BattleTalkConsoleWidget battleTalkConsoleWidget = inv.AddComponent<BattleTalkConsoleWidget>((int)EWidget.TalkRoot);
            battleTalkConsoleWidget.InitializeSafely(m_window);

            BattleDriveWidget battleDriveWidget = inv.AddComponent<BattleDriveWidget>((int)EWidget.DriveRoot);
            battleDriveWidget.InitializeSafely(m_window);

            BattleNormalConsoleWidget battleNormalConsoleWidget = inv.AddComponent<BattleNormalConsoleWidget>((int)EWidget.NormalRoot);
            battleNormalConsoleWidget.InitializeSafely(m_window);

            BattleActionConsoleWidget battleActionConsoleWidget = inv.AddComponent<BattleActionConsoleWidget>((int)EWidget.BattleRoot);
            battleActionConsoleWidget.InitializeSafely(m_window);
            return true;
        }

        /// <summary>
        /// The pack and battle-info panels hide this panel while they are open and show it again
        /// when they close. Settlement hides it; watching the next teammate and Battle_MainOpen
        /// show it. Every registration here has a matching removal below.
        /// </summary>
        protected override void RegisterListener()
        {
            EventManager.instance.RegisterListener(EventID.Settlement_Ready, OnSettlementReady);
            EventManager.instance.RegisterListener(EventID.Watch_Next_Teammate, OnWatchNextTeammate);
            EventManager.instance.RegisterListener(EventID.PackPanel_Opened, OnOtherPanelOpened);
            EventManager.instance.RegisterListener(EventID.PackPanel_Closed, OnOtherPanelClosed);
            EventManager.instance.RegisterListener(EventID.BattleInfoPanel_Opened, OnOtherPanelOpened);
            EventManager.instance.RegisterListener(EventID.BattleInfoPanel_Closed, OnOtherPanelClosed);

            EventManager.instance.RegisterListener(EventID.Battle_MainOpen, OnMainPanelOpen);
            EventManager.instance.RegisterListener(EventID.Battle_MainClose, OnMainPanelClose);
        }


        protected override void RemoveListener()
        {
            EventManager.instance.RemoveListener(EventID.Settlement_Ready, OnSettlementReady);
            EventManager.instance.RemoveListener(EventID.Watch_Next_Teammate, OnWatchNextTeammate);
            EventManager.instance.RemoveListener(EventID.PackPanel_Opened, OnOtherPanelOpened);
            EventManager.instance.RemoveListener(EventID.PackPanel_Closed, OnOtherPanelClosed);
            EventManager.instance.RemoveListener(EventID.BattleInfoPanel_Opened, OnOtherPanelOpened);
            EventManager.instance.RemoveListener(EventID.BattleInfoPanel_Closed, OnOtherPanelClosed);

            EventManager.instance.RemoveListener(EventID.Battle_MainOpen, OnMainPanelOpen);
            EventManager.instance.RemoveListener(EventID.Battle_MainClose, OnMainPanelClose);
        }

        private void OnMainPanelOpen()
        {
            SetActive(true);
        }

        private void OnMainPanelClose()
        {
            SetActive(false);
        }


        private void OnSettlementReady()
        {
            SetActive(false);
            // maps[1] is the BigMap, hidden here together with the panel.
            maps[1].SetActive(false);  //临时处理
        }

        private void OnWatchNextTeammate()
        {
            SetActive(true);
        }

        private void OnOtherPanelOpened()
        {
            SetActive(false);
        }

        private void OnOtherPanelClosed()
        {
            SetActive(true);
        }

        /// <summary>
        /// Skips the frame while the host player is invalid; otherwise each map gets
        /// Time.deltaTime, which BattleMap.UpdateLogic uses for its resync countdown.
        /// </summary>
        private void Update()
        {
            if (!CtiUtility.IsHostPlayerValid())
            {
                return;
            }

            for (int i = 0; i < maps.Length; i++)
            {
                maps[i].UpdateLogic(Time.deltaTime);
            }
        }
    }

}
