/*
 * Drives one player's HP bar, energy bar and a forecast bar that previews healing. Init takes the
 * three images and a speed indicator from an inventory on the same object, and reads max HP and
 * max energy from the fight config. A host-player event picks the shown player through SetPlayer.
 * Later proxy-model and game events call RefreshHp or RefreshEp, which read the local fight model
 * for the host or the remote-player table for anyone else. Update recomputes the forecast fill
 * every frame from curHp and the last forecast values.
 */
using Chiji.Game.Data;
using Chiji.Game.Player;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using UnityEngine;
using UnityEngine.UI;

public class BattleHostHpWidget : UIComponent
{
	protected override bool Init()
	{
		// Without the inventory, Init returns false before base.Init runs. Indices 0 to 3 follow
		// the order of EWidget.
		GameObjectInventory component = base.GetComponent<GameObjectInventory>();
		if (component == null)
		{
			return false;
		}
		this.hpBarImage = component.GetComponent<Image>(0, false);
		this.epBarImage = component.GetComponent<Image>(1, false);
		this.fcBarImage = component.GetComponent<Image>(2, false);
		this.speedRoot = component.Get(3);
		// maxHp and maxEp are read once here and are the divisors for every fill amount below.
		this.maxHp = Singleton<StaticDataManager>.instance.GetFightSceneConfig().PlayerInitData.Value.CMaxHp;
		this.maxEp = Singleton<StaticDataManager>.instance.GetFightSceneConfig().PlayerInitData.Value.CMaxEnergy;
		return base.Init();
	}

	protected override void RegisterListener()
	{
		Singleton<EventManager>.instance.RegisterListener<int>(EventID.Battle_SetHostPlayer, new System.Action<int>(this.SetPlayer));
		Singleton<EventManager>.instance.RegisterListener<int, Vector2>(EventID.BattleMap_ClickableSignal_Draw, new System.Action<int, Vector2>(this.OnSignalDraw));
		Singleton<EventManager>.instance.RegisterListener<int, float, float>(EventID.BattleMainPanel_SupplyUse_Forecast, new System.Action<int, float, float>(this.OnForecast));
		// These handlers are keyed by numeric ids, and RemoveListener must detach the same four.
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[23014].BubbleEventHandler += this.OnReceiveHpChange;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[23013].BubbleEventHandler += this.OnReceiveEpChange;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22010].BubbleEventHandler += this.OnReceivePlayerState;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22024].BubbleEventHandler += this.OnReceiveRemoteHpChange;
	}

	protected override void RemoveListener()
	{
		// Removal works with fresh delegate instances because delegates compare equal by target
		// and method.
		Singleton<EventManager>.instance.RemoveListener<int>(EventID.Battle_SetHostPlayer, new System.Action<int>(this.SetPlayer));
		Singleton<EventManager>.instance.RemoveListener<int, Vector2>(EventID.BattleMap_ClickableSignal_Draw, new System.Action<int, Vector2>(this.OnSignalDraw));
		Singleton<EventManager>.instance.RemoveListener<int, float, float>(EventID.BattleMainPanel_SupplyUse_Forecast, new System.Action<int, float, float>(this.OnForecast));
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[23014].BubbleEventHandler -= this.OnReceiveHpChange;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[23013].BubbleEventHandler -= this.OnReceiveEpChange;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22010].BubbleEventHandler -= this.OnReceivePlayerState;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22024].BubbleEventHandler -= this.OnReceiveRemoteHpChange;
	}

	private void OnSignalDraw(int playerId, Vector2 posScale)
	{
		// A position with both coordinates non-negative marks the player as signaled. For example,
		// (-1, 0.5) clears the flag.
		if (playerId == this.playerUid)
		{
			CtiPlayerHandle player = Singleton<CtiPlayerManager>.instance.GetPlayer(this.playerUid);
			if (player != null)
			{
				bool hasSignaled = posScale.x >= 0f && posScale.y >= 0f;
				player.HasSignaled = hasSignaled;
			}
		}
	}

	private void OnForecast(int hpAdd, float hpAddRate, float maxHpRate)
	{
		if (this.isHostPlayer)
		{
			this.hpAdd = hpAdd;
			this.hpAddRate = hpAddRate;
			this.maxHpRate = maxHpRate;
			// Example: curHp 40, maxHp 100, hpAdd 20 and hpAddRate 0.1 give (40+20+10)/100 = 0.7.
			// With maxHpRate 0.6 the fill is capped at 0.6.
			this.fcBarImage.SetFillAmountSafely(Mathf.Min((this.curHp + hpAdd + this.maxHp * hpAddRate) / this.maxHp, maxHpRate));
		}
	}

	private void OnReceiveHpChange(ProxyModelUpdateEvent bubbleevent)
	{
		if (this.isHostPlayer)
		{
			this.RefreshHp();
		}
	}

	private void OnReceiveEpChange(ProxyModelUpdateEvent bubbleevent)
	{
		if (this.isHostPlayer)
		{
			this.RefreshEp();
		}
	}

	private void OnReceiveRemoteHpChange(ProxyModelUpdateEvent bubbleevent)
	{
		// The first element of curs is compared with the displayed uid, so updates for other
		// players are ignored.
		if (bubbleevent.curs[0] == this.playerUid)
		{
			this.RefreshHp();
		}
	}

	private void OnReceivePlayerState(ProxyModelUpdateEvent bubbleevent)
	{
		if (bubbleevent.curs[0] == this.playerUid)
		{
			this.RefreshHp();
		}
	}

	public void SetPlayer(int uid)
	{
		// An unknown uid is ignored, so the previous player stays displayed.
		CtiPlayerHandle player = Singleton<CtiPlayerManager>.instance.GetPlayer(uid);
		if (player != null)
		{
			this.playerUid = uid;
			this.isHostPlayer = (this.playerUid == Singleton<CtiPlayerManager>.instance.HostPlayerID);
			this.RefreshHp();
			this.RefreshEp();
		}
	}

	private void RefreshHp()
	{
		if (this.isHostPlayer)
		{
			this.curHp = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM().hp;
		}
		else
		{
			Chiji.cache.proxy_model.RemoteFightPlayerPM remoteFightPlayerPM;
			// If the remote player has no entry, curHp keeps its previous value.
			if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(this.playerUid, out remoteFightPlayerPM))
			{
				// A playerState of 0 is shown as zero HP, whatever the stored hp is.
				this.curHp = (remoteFightPlayerPM.playerState != 0) ? remoteFightPlayerPM.hp : 0f;
			}
		}
		float num = this.curHp / this.maxHp;
		this.hpBarImage.SetFillAmountSafely(num);
		CtiPlayerHandle player = Singleton<CtiPlayerManager>.instance.GetPlayer(this.playerUid);
		// Colors change only when the entity and its activity exist. Otherwise the bar keeps its
		// last color.
		if (player != null && player.playerEntity != null && player.playerEntity.entityActivity != null)
		{
			if (player.playerEntity.playerState == EPlayerState.E_PLAYER_ST_DYING)
			{
				this.hpBarImage.SetColorSafely(Color.red);
			}
			else
			{
				// The scan starts at the second-to-last entry, so the 1.0 entry is never used. It
				// picks the highest threshold that num reaches: 0.5 gives the 0.2 color, and 0.8
				// or full HP gives white.
				for (int i = BattleHostHpWidget.ColorInfos.Length - 2; i >= 0; i--)
				{
					if (num >= BattleHostHpWidget.ColorInfos[i].value)
					{
						this.hpBarImage.SetColorSafely(BattleHostHpWidget.ColorInfos[i].color);
						break;
					}
				}
			}
		}
	}

	private void RefreshEp()
	{
		if (this.isHostPlayer)
		{
			this.curEp = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM().energy;
		}
		// Energy is only updated for the host. For other players curEp keeps its last value, and
		// the speed indicator shows only above 2.
		this.speedRoot.SetActiveSafely(this.curEp > 2f);
		this.epBarImage.SetFillAmountSafely(this.curEp / this.maxEp);
	}

	private void Update()
	{
		// This runs for any displayed player every frame, so the forecast follows curHp between
		// forecast events.
		this.fcBarImage.SetFillAmountSafely(Mathf.Min((this.curHp + this.hpAdd + this.maxHp * this.hpAddRate) / this.maxHp, this.maxHpRate));
	}

	private Image hpBarImage;

	private Image epBarImage;

	private Image fcBarImage;

	private GameObject speedRoot;

	private bool isHostPlayer;

	private int playerUid;

	private float curHp;

	private float maxHp;

	private float curEp;

	private float maxEp;

	private float hpAdd;

	private float hpAddRate;

	private float maxHpRate;

	/// <summary>
	/// Thresholds are ascending, which the downward scan in RefreshHp depends on.
	/// </summary>
	private static BattleHostHpWidget.HpColorInfo[] ColorInfos = new BattleHostHpWidget.HpColorInfo[]
	{
		new BattleHostHpWidget.HpColorInfo(new Color(1f, 0f, 0f), 0f),
		new BattleHostHpWidget.HpColorInfo(new Color(0.8901961f, 0.4509804f, 0.43529412f), 0.2f),
		new BattleHostHpWidget.HpColorInfo(new Color(1f, 1f, 1f), 0.75f),
		new BattleHostHpWidget.HpColorInfo(new Color(0.49803922f, 0.49803922f, 0.49803922f), 1f)
	};

	/// <summary>
	/// Names the inventory indices used in Init.
	/// </summary>
	private enum EWidget
	{
		HpBarImage,
		EpBarImage,
		FcBarImage,
		SpeedRoot
	}

	/// <summary>
	/// Pairs a bar color with the lowest HP fraction that uses it.
	/// </summary>
	private class HpColorInfo
	{
		public HpColorInfo(Color color, float value)
		{
			this.color = color;
			this.value = value;
		}

		public Color color;

		public float value;
	}
}
