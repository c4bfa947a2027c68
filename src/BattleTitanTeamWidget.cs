/*
 * Builds the titan team bar by adding a time widget and left and right team cells onto inventory
 * entries. The left cell is initialised with true and the right with false. The button entry is
 * hooked so that a click broadcasts that the battle info panel opened.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Player;
using Chiji.Network;
using Chiji.cache.proxy_model;
using UnityEngine.EventSystems;

public class BattleTitanTeamWidget : UIComponent
{
    enum EWidget
    {
        Btn,
        TimeWidget,
        LeftWidget,
        RightWidget,
    }

    protected override bool Init()
    {
        var inventory = GetComponent<GameObjectInventory>();
        GameObject btn = inventory.Get((int)EWidget.Btn);
        var time = inventory.AddComponent<BattleTitanSceneTimeWidget>((int)EWidget.TimeWidget);
        time.Initialize(m_window);
        var left = inventory.AddComponent<BattleTitanTeamCell>((int)EWidget.LeftWidget);
        left.Initialize(m_window, true);
        var right = inventory.AddComponent<BattleTitanTeamCell>((int)EWidget.RightWidget);
        right.Initialize(m_window, false);

        var btnComponent = UIEventListener.Get(btn);
        btnComponent.SetEvent(UIEventType.PointerClick, OnClick);

        return base.Init();
    }

    void OnClick(UIEvent obj)
    {
        EventManager.instance.BroadCast(EventID.BattleInfoPanel_Opened);
    }
}
