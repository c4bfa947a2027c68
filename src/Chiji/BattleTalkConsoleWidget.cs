/*
 * Sets up the team shout panel and its talk button. The panel is always created, but the button is
 * wired to open it and shown only when the host's team has more than one member.
 */
namespace Chiji
{
    using Chiji.cache.proxy_model;
    using Chiji.Gameplay.UI;
    using Chiji.Gameplay.Utilities;
    using Io.Dranonix.ChijiProtocol.Pb;
    using Google.Protobuf;
    using UnityEngine;

    public class BattleTalkConsoleWidget : UIComponent
    {
        private enum EWidget
        {
            TalkPanel,
            TalkBtn,
        }

        private ShoutPanel shoutPanel;

        protected override bool Init()
        {
            var gOInventory = GetComponent<GameObjectInventory>();
            shoutPanel = gOInventory.AddComponent<ShoutPanel>((int)EWidget.TalkPanel);
            shoutPanel.Initialize(m_window);
            var fightPlayerPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM();
            var talkBtn = gOInventory.Get((int)EWidget.TalkBtn);
            // The ShoutRoot and the click handler are added only for teams of two or more. A solo
            // player's button is hidden on the next step and never wired.
            if (fightPlayerPM.teamMembers.Count > 1)
            {
                var talkRoot = talkBtn.AddComponent<ShoutRoot>();
                talkRoot.Initialize(m_window);
                UIEventListener.Get(talkBtn).SetEvent(UIEventType.PointerClick, OpenShoutPanel);
            }
            talkBtn.SetActiveSafely(fightPlayerPM.teamMembers.Count > 1);
            return base.Init();
        }

        private void OpenShoutPanel(UIEvent e)
        {
            // Only opens the panel; this widget never closes it.
            shoutPanel.SetActive(true);
        }
    }
}
