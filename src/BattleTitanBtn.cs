/*
 * Drives the titan summon button from the host player's titan energy. UpdateTitanEnergy runs at
 * Init and whenever handler 22041 reports the host player ID; it sets the fill ratio and the
 * canClick flag. The canClick callback shows the active object and broadcasts
 * BattleTitanSceneNotify. Clicking the button, or pressing T in Update, asks CtiCommoncmd to
 * summon a titan at the host entity's position and rotation.
 */
using Chiji.cache.proxy_model;
using Chiji.Game.Data;
using Chiji.Game.Player;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using UnityEngine;
using UnityEngine.UI;

public class BattleTitanBtn : UIComponent
{
	private enum EWidget
	{
		Btn,
		Fill,
		ActiveObj
	}

	private Image fillImage;

	private GameObject activeObj;

	private int maxEnergy;

	private ListenedValue<bool> canClick = new ListenedValue<bool>();

	protected override bool Init()
	{
		// maxEnergy is read once at Init from the titan fight config and serves as the full-bar
		// threshold.
		maxEnergy = Singleton<StaticDataManager>.instance.GetTitanFightConfig().TitanEnergy;
		GameObjectInventory component = GetComponent<GameObjectInventory>();
		fillImage = component.GetComponent<Image>(1);
		activeObj = component.Get(2);
		GameObject val = component.Get(0);
		UIEventListener.Get(val).SetEvent(UIEventType.PointerClick, OnClick);
		canClick.OnValueChanged += OnCanClickUpdated;
		UpdateTitanEnergy();
		return base.Init();
	}

	protected override void RegisterListener()
	{
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22041].BubbleEventHandler += OnTitanEnergeUpdate;
		base.RegisterListener();
	}

	protected override void RemoveListener()
	{
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22041].BubbleEventHandler -= OnTitanEnergeUpdate;
		base.RemoveListener();
	}

	private void OnTitanEnergeUpdate(ProxyModelUpdateEvent bubbleevent)
	{
		if (bubbleevent.curs[0] == Singleton<CtiPlayerManager>.instance.HostPlayerID)
		{
			UpdateTitanEnergy();
		}
	}

	private void OnCanClickUpdated(bool pre, bool cur)
	{
		MonoExtension.SetActiveSafely(activeObj, cur);
		if (cur)
		{
			// The broadcast happens only for a true value, with 0 as its argument. A false value
			// just hides activeObj.
			Singleton<EventManager>.instance.BroadCast(EventID.BattleTitanSceneNotify, 0);
		}
	}

	private void OnClick(UIEvent obj)
	{
		CtiAbstractPlayer playerEntity = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity;
		// A click is ignored when there is no host entity or while it is falling. The T key path
		// below checks only for a missing entity.
		if (playerEntity != null && playerEntity.playerState != EPlayerState.E_PLAYER_ST_FALLING)
		{
			Singleton<CtiCommoncmd>.instance.SummonTitan(playerEntity.cachedTrans.position, playerEntity.cachedTrans.rotation);
		}
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.T))
		{
			CtiAbstractPlayer playerEntity = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity;
			if (playerEntity != null)
			{
				Singleton<CtiCommoncmd>.instance.SummonTitan(playerEntity.cachedTrans.position, playerEntity.cachedTrans.rotation);
			}
		}
	}

	private void UpdateTitanEnergy()
	{
		// Nothing changes if the host has no remotePlayers entry. Example: with maxEnergy 100,
		// titanEnergy 40 gives fill 0.4 and canClick false, while 100 gives a full bar and enables
		// the button. Unity clamps fillAmount to 0..1, so surplus energy still shows a full bar.
		if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(Singleton<CtiPlayerManager>.instance.HostPlayerID, out var value))
		{
			int titanEnergy = value.titanEnergy;
			canClick.Value = titanEnergy >= maxEnergy;
			fillImage.fillAmount = (float)titanEnergy / (float)maxEnergy;
		}
	}
}
