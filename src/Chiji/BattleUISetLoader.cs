/*
 * Applies the saved battle-UI layout setting to this game object. The serialized widgetType
 * chooses which setting key, counted as an offset from BattleUI_Controller_On_L. The setting is
 * applied at Init and again on every apply-change event, except in titan mode.
 */
namespace Chiji
{
    using Chiji.Gameplay.UI;
    using Chiji.Gameplay.Utilities;
    using Chiji.Network;
    using Chiji.Util;
    using UnityEngine;

    public class BattleUISetLoader : UIComponent
    {
        [SerializeField]
        private EBattleUISetWidgetType widgetType;

        protected override bool Init()
        {
            // In the newbie guide with a negative scene uid, only the first apply is skipped.
            // OnApplyChange still runs on later apply-change events.
            if ((int)CtiUtility.s_cur_fight_scene_uid < 0 && CtiDedicateServer.instance.g_fightMode == Io.Dranonix.ChijiProtocol.Pb.FightMode.NewbieGuide)
            {
            }
            else
            {
                OnApplyChange();
            }
            return base.Init();
        }

        protected override void RegisterListener()
        {
            Singleton<EventManager>.instance.RegisterListener(EventID.BattleUISetPanel_ApplyChange, OnApplyChange);
            base.RegisterListener();
        }

        protected override void RemoveListener()
        {
            Singleton<EventManager>.instance.RemoveListener(EventID.BattleUISetPanel_ApplyChange, OnApplyChange);
            base.RemoveListener();
        }
        
        private void OnApplyChange()
        {
            if (CtiUtility.IsTitanMode())
            {
                return;
            }
            // The setting key is found by adding widgetType to BattleUI_Controller_On_L, so
            // widgetType 2 selects the second setting after it. Both enums must therefore keep
            // matching order.
            Singleton<SettingManager>.instance.SetUI(ESettingType.BattleUI_Controller_On_L + (int)widgetType, this.gameObject);
        }
    }
}
