/*
 * Top battle HUD panel. CreateWindow makes a window from the prefab at windowPath, adds this
 * component to the window's root object and hands it the window. Init attaches notification
 * widgets to inventory slots and picks titan-mode notifications or the normal continuous-kill one.
 * The panel hides while the battle info panel is open and shows again when it closes.
 */
namespace Chiji
{
    using Chiji.Gameplay.UI;
    using Chiji.Gameplay.Utilities;
    using Chiji.Network;
    using Chiji.Util;
    using UnityEngine;

    public class BattleTopPanel : UIComponent
    {
        /// <summary>
        /// Prefab path passed to UIWindowManager.CreateWindow.
        /// </summary>
        public const string windowPath = "Exporter/UI/Battle/Prefab/BattleTopPanel";

        /// <summary>
        /// Slot indices in the GameObjectInventory; their order must match the prefab.
        /// </summary>
        private enum EWidget
        {
            ProgressBar,
            TeamNotify,
            WrongNotify,
            PoiNotify,
            KillNotify,
            PickNotify,
            TitanSceneNotify,
            TitanKillNotify,
            TitanScoreNotify,
        }

        public static BattleTopPanel CreateWindow()
        {
            UIWindow uiWindow = Singleton<UIWindowManager>.instance.CreateWindow(windowPath, false);
            // The component goes on the new window's root object, which must carry the
            // GameObjectInventory that Init reads.
            BattleTopPanel topPanel = uiWindow.gameObject.AddComponent<BattleTopPanel>();
            topPanel.Initialize(uiWindow);
            return topPanel;
        }

        protected override bool Init()
        {
            var gOInventory = GetComponent<GameObjectInventory>();
            // These five notification widgets are created in every mode.
            BattleProgressBar widget = gOInventory.AddComponent<BattleProgressBar>((int)EWidget.ProgressBar);
            widget.Initialize(m_window);
            BattleTeamNotifyWidget teamCell = gOInventory.AddComponent<BattleTeamNotifyWidget>((int)EWidget.TeamNotify);
            teamCell.Initialize(m_window);
            BattleWrongNotifyWidget battleWrongWidget = gOInventory.AddComponent<BattleWrongNotifyWidget>((int)EWidget.WrongNotify);
            battleWrongWidget.Initialize(m_window);
            BattlePoisonNotifyWidget battlePoisonNotify = gOInventory.AddComponent<BattlePoisonNotifyWidget>((int)EWidget.PoiNotify);
            battlePoisonNotify.Initialize(m_window);
            BattlePickNotifyWidget battlePickWidget = gOInventory.AddComponent<BattlePickNotifyWidget>((int)EWidget.PickNotify);
            battlePickWidget.Initialize(m_window);
            // titan battle scene notifywidget
            if (CtiUtility.IsTitanMode())
            {
                // In titan mode the three titan notifications are attached and the KillNotify slot
                // gets no component. In other modes only the continuous-kill widget is added, and
                // the three titan slots stay empty.
                var titanSceneNotify = gOInventory.AddComponent<BattleTitanSceneNotifyWidget>((int)EWidget.TitanSceneNotify);
                titanSceneNotify.InitializeSafely(m_window);
                var titanKillNotify = gOInventory.AddComponent<BattleTitanKillNotifyWidget>((int)EWidget.TitanKillNotify);
                titanKillNotify.InitializeSafely(m_window);
                var titanScoreNotify = gOInventory.AddComponent<BattleTitanScoreNotifyWidget>((int)EWidget.TitanScoreNotify);
                titanScoreNotify.InitializeSafely(m_window);
            }
            else
            {
                var continueKillNotify = gOInventory.AddComponent<BattleContinueKillNotifyWidget>((int)EWidget.KillNotify);
                continueKillNotify.InitializeSafely(m_window);
            }
            return base.Init();
        }

        protected override void RegisterListener()
        {
            // Opening and closing the info panel toggle this panel's visibility.
            Singleton<EventManager>.instance.RegisterListener(EventID.BattleInfoPanel_Opened, OnInfoPanelOpened);
            Singleton<EventManager>.instance.RegisterListener(EventID.BattleInfoPanel_Closed, OnInfoPanelClosed);
            base.RegisterListener();
        }

        protected override void RemoveListener()
        {
            Singleton<EventManager>.instance.RemoveListener(EventID.BattleInfoPanel_Opened, OnInfoPanelOpened);
            Singleton<EventManager>.instance.RemoveListener(EventID.BattleInfoPanel_Closed, OnInfoPanelClosed);
            base.RemoveListener();
        }

        private void OnInfoPanelOpened()
        {
            // The event is not counted, so two opens followed by one close leave the panel shown.
            SetActive(false);
        }

        private void OnInfoPanelClosed()
        {
            SetActive(true);
        }
    }
}
