/*
 * Shows the health and shield bars of the titan spawned by a given player. SetPlayer swaps the
 * player ID for the titan's uid and reads the titan's maximum Hp and Shield from static data.
 * RefreshPanel then reads the current values from the vehicles table under that uid. Events on
 * handlers 22110 and 22121 whose first ID matches the uid trigger a refresh.
 */
using Chiji.cache.proxy_model;
using Chiji.Game.Player;
using Chiji.Gameplay.UI;
using Chiji.Network;
using UnityEngine.UI;

public class BattleTitanHpWidget : UIComponent
{
	private enum EWidget
	{
		HpBarImage,
		EpBarImage
	}

	private Image hpBarImage;

	private Image epBarImage;

	/// <summary>
	/// Holds the spawned titan's uid, not the player's ID. Both the event filters and the vehicles
	/// lookup use it.
	/// </summary>
	private int playerId;

	private float curHp;

	private float maxHp;

	private float curEp;

	private float maxEp;

	protected override bool Init()
	{
		GameObjectInventory component = GetComponent<GameObjectInventory>();
		hpBarImage = component.GetComponent<Image>(0);
		epBarImage = component.GetComponent<Image>(1);
		return base.Init();
	}

	protected override void RegisterListener()
	{
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22110].BubbleEventHandler += OnReceiveHpChange;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22121].BubbleEventHandler += OnReceiveEpChange;
	}

	protected override void RemoveListener()
	{
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22110].BubbleEventHandler -= OnReceiveHpChange;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22121].BubbleEventHandler -= OnReceiveEpChange;
	}

	private void OnReceiveHpChange(ProxyModelUpdateEvent bubbleevent)
	{
		if (bubbleevent.curs[0] == playerId)
		{
			RefreshPanel();
		}
	}

	private void OnReceiveEpChange(ProxyModelUpdateEvent bubbleevent)
	{
		if (bubbleevent.curs[0] == playerId)
		{
			RefreshPanel();
		}
	}

	public void SetPlayer(int id)
	{
		CtiPlayerHandle player = Singleton<CtiPlayerManager>.instance.GetPlayer(id);
		// Nothing is set when the player is unknown or has no remotePlayers entry, so an earlier
		// uid stays in effect.
		if (player != null && Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(id, out var value))
		{
			playerId = value.spawnTitan.uid;
			// If the titan info lookup fails, maxHp and maxEp keep their previous values.
			if (Singleton<Chiji.Game.Data.StaticDataManager>.instance.getTitanInfo(value.spawnTitan.rid, out var titanInfo))
			{
				maxHp = titanInfo.Hp;
				maxEp = titanInfo.Shield;
			}
			RefreshPanel();
		}
	}

	private void RefreshPanel()
	{
		if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().vehicles.TryGetValue(playerId, out var value))
		{
			curHp = value.hp;
			curEp = value.shield;
			// Bars change only when the uid has a vehicles entry. Example: hp 300 of maxHp 600
			// gives a 0.5 health fill, and shield 0 of 200 gives an empty shield bar.
			MonoExtension.SetFillAmountSafely(hpBarImage, curHp / maxHp);
			MonoExtension.SetFillAmountSafely(epBarImage, curEp / maxEp);
		}
	}
}
