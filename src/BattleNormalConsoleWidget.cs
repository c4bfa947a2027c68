/*
 * Sets up the battle console's settings and help buttons and initializes the YouMePanel in its
 * inventory slot.
 */
using UnityEngine;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Player;

public class BattleNormalConsoleWidget : UIComponent
{
    enum EWidget
    {
        SettingBtn= 0,
        HelpBtn = 1,
        YouMe = 2,
    }

    protected override bool Init()
    {
        var inventory = GetComponent<GameObjectInventory>();
        var settingBtn = inventory.Get((int)EWidget.SettingBtn);
        var helpBtn = inventory.Get((int)EWidget.HelpBtn);

        var youmePan = inventory.AddComponent<YouMePanel>((int)EWidget.YouMe);
        youmePan.Initialize();

        // The settings button runs a handler that broadcasts two events, while the help button
        // broadcasts BattleSupportPanel_Opened directly through the listener.
        UIEventListener.Get(settingBtn).SetEvent(UIEventType.PointerClick, OnSettingBtnClicked);
        UIEventListener.Get(helpBtn).SetEvent(UIEventType.PointerClick, EventID.BattleSupportPanel_Opened);
        return base.Init();
    }

    /// <summary>
    /// SettingPanel_Opened and EVT_OPEN_SETTING_PANEL are broadcast in that order, so listeners of
    /// either event react to one click.
    /// </summary>
    private void OnSettingBtnClicked(UIEvent e)
    {
        EventManager.instance.BroadCast(EventID.SettingPanel_Opened);
        EventManager.instance.BroadCast(EventID.EVT_OPEN_SETTING_PANEL);
    }
}
