/*
 * Shows one player's battle row: name, score, kill count, destroy count, nation flag, and an alive
 * or dead marker. SetPlayer binds the cell to a player id, fills in the name, colours and flag,
 * then refreshes the stat texts and the alive/dead state. Proxy-model events re-render the cell
 * only when the event's first value in curs equals the bound id. Init fills the widget fields, and
 * SetPlayer and the update methods use them.
 */
using Chiji.cache.proxy_model;
using Chiji.Game.Player;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.Util;
using UnityEngine;
using UnityEngine.UI;

public class BattleInfoTeamMemberCell : UIComponent
{
	private enum EWidget
	{
		NameText,
		ScoreText,
		KillCountText,
		DestroyCountText,
		FlagImage,
		AliveObj,
		DeadObj
	}

	private Text nameText;

	private Text scoreText;

	private Text killCountText;

	private Text destroyCountText;

	private Image flagImage;

	private GameObject aliveObj;

	private GameObject deadObj;

	/// <summary>
	/// Set by SetPlayer and stays 0 until then; every event handler compares curs[0] against it
	/// before redrawing.
	/// </summary>
	private int playerId;

	protected override bool Init()
	{
		GameObjectInventory component = GetComponent<GameObjectInventory>();
		// Widgets are read by fixed inventory slot, 0 to 6 in EWidget order, so the prefab's
		// inventory must keep that order.
		nameText = component.GetComponent<Text>(0);
		scoreText = component.GetComponent<Text>(1);
		killCountText = component.GetComponent<Text>(2);
		destroyCountText = component.GetComponent<Text>(3);
		flagImage = component.GetComponent<Image>(4);
		aliveObj = component.Get(5);
		deadObj = component.Get(6);
		return base.Init();
	}

	protected override void RegisterListener()
	{
		// Three of the event ids redraw the stat texts; 22010 redraws only the alive/dead markers.
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22042].BubbleEventHandler += OnUpdate;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22030].BubbleEventHandler += OnUpdate;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22052].BubbleEventHandler += OnUpdate;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22010].BubbleEventHandler += OnPlayerStateUpdate;
		base.RegisterListener();
	}

	protected override void RemoveListener()
	{
		// Each removal mirrors a subscription in RegisterListener, so the singleton handler keeps
		// no reference to this cell afterwards.
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22042].BubbleEventHandler -= OnUpdate;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22030].BubbleEventHandler -= OnUpdate;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22052].BubbleEventHandler -= OnUpdate;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22010].BubbleEventHandler -= OnPlayerStateUpdate;
		base.RemoveListener();
	}

	private void OnPlayerStateUpdate(ProxyModelUpdateEvent bubbleevent)
	{
		if (bubbleevent.curs[0] == playerId)
		{
			UpdatePlayerState();
		}
	}

	private void OnUpdate(ProxyModelUpdateEvent bubbleevent)
	{
		if (bubbleevent.curs[0] == playerId)
		{
			UpdateWidget();
		}
	}

	public void SetPlayer(int playerId)
	{
		this.playerId = playerId;
		CtiPlayerHandle player = Singleton<CtiPlayerManager>.instance.GetPlayer(playerId);
		if (player != null)
		{
			nameText.text = player.name;
			// Only the host's own row gets the host text colour; other rows keep the colours they
			// already have.
			if (playerId == Singleton<CtiPlayerManager>.instance.HostPlayerID)
			{
				MonoExtension.SetColorSafely(nameText, GlobalDefine.HostTextColor);
				MonoExtension.SetColorSafely(scoreText, GlobalDefine.HostTextColor);
				MonoExtension.SetColorSafely(killCountText, GlobalDefine.HostTextColor);
				MonoExtension.SetColorSafely(destroyCountText, GlobalDefine.HostTextColor);
			}
			MonoExtension.SetSpriteSafely(flagImage, UISpriteUtility.GetNationSprite(player.nation));
		}
		// Runs even when the player handle is missing, so the stats can still come from the
		// fight-scene data.
		UpdateWidget();
		UpdatePlayerState();
	}

	public void UpdateWidget()
	{
		// With no remote-player entry for the id, the texts keep whatever they showed before.
		if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(playerId, out var value))
		{
			scoreText.text = Singleton<NumericStringManager>.instance.GetNumber(value.score);
			killCountText.text = Singleton<NumericStringManager>.instance.GetNumber(value.killCount);
			destroyCountText.text = Singleton<NumericStringManager>.instance.GetNumber(value.killTitanCount);
		}
	}

	private void UpdatePlayerState()
	{
		CtiPlayerHandle player = Singleton<CtiPlayerManager>.instance.GetPlayer(playerId);
		// All three checks must pass, or the markers are left unchanged; any state other than
		// E_PLAYER_ST_DEAD counts as alive.
		if (CtiUtility.IsPlayerValid(player) && Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(playerId, out var value) && player.playerEntity != null)
		{
			bool flag = player.playerEntity.playerState == EPlayerState.E_PLAYER_ST_DEAD;
			MonoExtension.SetActiveSafely(aliveObj, !flag);
			MonoExtension.SetActiveSafely(deadObj, flag);
		}
	}
}
