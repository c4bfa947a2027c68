/*
 * Shows the host player's kill count as a notification cell. The widget subscribes to the
 * proxy-model event handler keyed 22030 while its listeners are registered. When that event's
 * first cursor value matches the host player's ID, it looks up the host's remote fight record. It
 * then pushes a pooled cell info whose text is the formatted kill count.
 */
using Chiji.Game.Player;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.cache.proxy_model;
using UnityEngine;

public class BattleContinueKillNotifyInfo : NotifyCellInfo
{
	public int killCount;
}

public class BattleContinueKillNotifyWidget : NotifyWidget<SimpleNotifyCell, NotifyCellInfo>
{
	protected override void RegisterListener()
	{
		// Subscribes before the base registration and unsubscribes in the same order in
		// RemoveListener, so each subscription is paired with a removal.
		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22030].BubbleEventHandler += OnRemainPlayerUpdate;
		base.RegisterListener();
	}

	protected override void RemoveListener()
	{
		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22030].BubbleEventHandler -= OnRemainPlayerUpdate;
		base.RemoveListener();
	}

	private void OnRemainPlayerUpdate(ProxyModelUpdateEvent bubbleevent)
	{
		// Events for any other player are ignored, so only the host's own updates produce a
		// notification.
		if (bubbleevent.curs[0] != CtiPlayerManager.instance.HostPlayerID)
		{
			return;
		}

		RemoteFightPlayerPM remotePm;
		// If the host has no entry in remotePlayers, nothing is queued.
		if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(CtiPlayerManager.instance.HostPlayerID, out remotePm))
		{
			NotifyCellInfo info = SmartReferencePool.instance.Fetch<NotifyCellInfo>(32, 4);
			// The notification text is the number string for killCount, with no surrounding
			// template.
			info.notifyStr = NumericStringManager.instance.GetNumber(remotePm.killCount);
			AddInfo(info);
		}
	}
}
