/*
 * Builds the battle HUD by attaching sub-widgets to the GameObjectInventory slots indexed by
 * EWidget, and keeps the alive-player and kill counters in step with the proxy model. Init creates
 * and initializes each child widget, binds the equipment panel and the HP widget to the host
 * player, and fills both counters once. After that, the counters are refreshed only when the proxy
 * model handler raises the events keyed 22101 and 23019.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Player;
using Chiji.Network;

public class BattleMonitorWidget : UIComponent
{
	/// <summary>
	/// These values are slot indices into the GameObjectInventory on this object, so they must
	/// match the inventory's slot order.
	/// </summary>
	private enum EWidget
	{
		DirRoolRoot = 0,
        FPSPingRoot = 1,
		TeammatePanel = 2,
		KillNumText = 3,
		AliveNumText = 4,
        NotifyRoot = 5,
        HpWidget = 6,
        EquipWidget = 7,
        AttackWarnRoot = 8,
        TitanRoot = 9,
	}

	private Text	aliveCountText;
	private Text	killedCountText;

	protected override bool Init()
	{
		GameObjectInventory inventory = GetComponent<GameObjectInventory>();

		var dirRoolWidget = inventory.AddComponent<DirectionRoolWidget>((int)EWidget.DirRoolRoot);
        dirRoolWidget.InitializeSafely(m_window);

        var fpsPingWidget = inventory.AddComponent<FPSPingWidget>((int)EWidget.FPSPingRoot);
        fpsPingWidget.Initialize(m_window);

        var teamPanel = inventory.AddComponent<TeammatePanel>((int)EWidget.TeammatePanel);
        teamPanel.InitializeSafely(m_window);

		// The counter texts are looked up rather than added, and both must be assigned before the
		// refresh calls at the end of Init.
		this.aliveCountText  = inventory.GetComponent<Text>((int)EWidget.AliveNumText, false);
		this.killedCountText = inventory.GetComponent<Text>((int)EWidget.KillNumText, false);

        var notifyWidget = inventory.AddComponent<BattleKillNotifyWidget>((int)EWidget.NotifyRoot);
        notifyWidget.Initialize(m_window);

        var solt = inventory.AddComponent<SimpleEquipPanel>((int)EWidget.EquipWidget);
        solt.InitializeSafely(m_window);
        if (solt != null)
        {
            solt.SetPlayer(CtiPlayerManager.instance.HostPlayerID);
        }

        var attackWarnWidget = inventory.AddComponent<BattleAttackWarnWidget>((int)EWidget.AttackWarnRoot);
        attackWarnWidget.Initialize(m_window);

        var titanPanle = inventory.AddComponent<Chiji.BattleTitanWidget>((int)EWidget.TitanRoot);
        titanPanle.InitializeSafely(m_window);

        var playerHp = inventory.AddComponent<BattleHostHpWidget>((int)EWidget.HpWidget);
        playerHp.Initialize(m_window);
        playerHp.SetPlayer(CtiPlayerManager.instance.HostPlayerID);

		// Fills the counters with the current values so they do not wait for the first update
		// event.
		this.RefreshAliveCount();
        this.RefreshKillCount();

        return base.Init();
	}

	protected override void RegisterListener()
	{
        // Each handler is added with += here and removed with the same key in RemoveListener, so
        // the two must stay paired or a counter would refresh more than once per event.
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[23019].BubbleEventHandler += this.OnRefreshKillCount;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22101].BubbleEventHandler += this.OnRemotePlayerUpdate;
        base.RegisterListener();
	}

	protected override void RemoveListener()
	{
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[23019].BubbleEventHandler -= this.OnRefreshKillCount;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22101].BubbleEventHandler -= this.OnRemotePlayerUpdate;
		base.RemoveListener();
	}

	/// <summary>
	/// The event payload is ignored, and the alive count is reread from the model instead.
	/// </summary>
	private void OnRemotePlayerUpdate(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
	{
		this.RefreshAliveCount();
	}

	private void OnRefreshKillCount(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
	{
        this.RefreshKillCount();
    }

	private void RefreshAliveCount()
	{
		// The alive count comes from the fight scene model, while the kill count below comes from
		// the fight player model.
		int alivePlayerCount = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remainPlayer;
		aliveCountText.SetTextSafely(Singleton<NumericStringManager>.instance.GetNumber(alivePlayerCount));
	}

	private void RefreshKillCount()
	{
        int killCount = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM().killCount;
		killedCountText.SetTextSafely(Singleton<NumericStringManager>.instance.GetNumber(killCount));
	}
}
