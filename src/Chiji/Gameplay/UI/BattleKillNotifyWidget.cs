/*
 * Feeds the kill feed from kill reports. While subscribed to the proxy-model handler keyed 22072,
 * each event fetches a pooled BattleKillNotifyInfo. It fills that info from the fight scene's
 * current killReport and queues it. Each cell that starts is moved to the front of its parent's
 * children.
 */
using Chiji.cache.proxy_model;
using Chiji.Gameplay.UI;
using Chiji.Network;

namespace Chiji.Gameplay.UI
{
	public class BattleKillNotifyWidget : NotifyWidget<BattleKillNotifyCell, BattleKillNotifyInfo>
	{
		protected override void RegisterListener()
		{
			ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22072].BubbleEventHandler += OnKillReportUpdate;
		}

		protected override void RemoveListener()
		{
			ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22072].BubbleEventHandler -= OnKillReportUpdate;
		}

		private void OnKillReportUpdate(ProxyModelUpdateEvent bubbleevent)
		{
			// Reads whatever killReport the fight scene holds when the event fires, so the info
			// must be adapted here, before the report changes.
			var copy = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().killReport;

			BattleKillNotifyInfo tmpInfo = SmartReferencePool.instance.Fetch<BattleKillNotifyInfo>(32, 4);
			tmpInfo.Adapt(copy);
			AddInfo(tmpInfo);
		}

		protected override void OnCellStart(NotifyCell cell)
		{
			// Sibling index 0 makes the starting cell the first child, ahead of cells started
			// earlier.
			cell.transform.SetSiblingIndex(0);
			base.OnCellStart(cell);
		}
	}
}
