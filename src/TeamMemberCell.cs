/*
 * Shows one teammate's name, team slot number, health bar, map-signal marker and status icon.
 * SetPlayer binds the cell to a uid and fills every widget. After that, health is refreshed when
 * proxy-model events 22010 or 22024 arrive for that uid, and the signal marker follows map signal
 * events. The status icon is recomputed every frame in Update. Init must run before SetPlayer,
 * because it resolves the widgets and reads the max HP that RefreshHp divides by.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Data;
using Chiji.Game.Player;
using UnityEngine;
using UnityEngine.UI;
using Chiji.Network;
using Chiji.cache.proxy_model;
using Chiji.Util;

public class TeamMemberCell : UIComponent
{
	/// <summary>
	/// Each value is a slot index in the root GameObjectInventory, so this order must match the
	/// inventory's slots.
	/// </summary>
	private enum EWidget
	{
		NameText,
		HpBarImage,
		StateRoot,
		SignalImage,
		NumText,
	}

	/// <summary>
	/// Each value is the index of a child under stateInventory, so this order must match those
	/// children.
	/// </summary>
	private enum EStateWidget
	{
		None,
		Driving,
		Aid,
		Dead,
		Plane,
		OffLine,
	}

	private class HpColorInfo
	{
		public Color color;
		public float value;

		public HpColorInfo(Color color , float value)
		{
			this.color = color;
			this.value = value;
		}
	}

	/// <summary>
	/// Thresholds rise with the array index. RefreshHp scans down from the second-to-last entry, so
	/// that loop never picks the grey last entry. For example, 0.5 fails 0.75 but passes 0.2,
	/// giving the second colour.
	/// </summary>
	private static HpColorInfo[] ColorInfos = new HpColorInfo[]
	{
		new HpColorInfo(new Color(1f,0f,0f,1f),0f),//0%-20%
		new HpColorInfo(new Color(227f/255f,115f/255f,111f/255f,1f),0.2f),//20%-75%
		new HpColorInfo(new Color(1f,1f,1f,1f),0.75f),//75%-100%
		new HpColorInfo(new Color(127f/255f,127f/255f,127f/255f,1f),1f),//dead
	};


	private Image hpBarImage;
	private Image signalImage;
	private Text nameText;
	private Text teamNumText;


	private int playerUid;
	private float curHp;
	private float maxHp;

	//状态栏(跳伞、驾驶。。。)
	GameObjectInventory stateInventory;
	/// <summary>
	/// Starting at None means the ChangeState(None) call in Init fails the equality guard, so no
	/// state child is toggled then.
	/// </summary>
	private EStateWidget curState = EStateWidget.None;

	protected override bool Init()
	{
		GameObjectInventory root = GetComponent<GameObjectInventory>();
		this.hpBarImage = root.GetComponent<Image>((int)EWidget.HpBarImage, false);
		this.nameText = root.GetComponent<Text>((int)EWidget.NameText, false);
		this.stateInventory = root.GetComponent<GameObjectInventory>((int)EWidget.StateRoot, false);
		this.signalImage = root.GetComponent<Image>((int)EWidget.SignalImage, false);

		// This is the divisor for the fill ratio, so a config value of zero would make the ratio
		// non-finite.
		maxHp = StaticDataManager.instance.GetFightSceneConfig().PlayerInitData.Value.CMaxHp; ;
		teamNumText = root.GetComponent<Text>((int)EWidget.NumText, false);

		ChangeState(EStateWidget.None);

		return base.Init();
	}

	protected override void RegisterListener()
	{
		EventManager.instance.RegisterListener<int,Vector2>(EventID.BattleMap_ClickableSignal_Draw, OnSignalDraw);

		// Handlers are attached by event key; RemoveListener must detach the same delegates from
		// the same keys.
		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22010].BubbleEventHandler += OnReceivePlayerState;
		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22024].BubbleEventHandler += OnReceiveRemoteHpChange;
	}

	protected override void RemoveListener()
	{
		EventManager.instance.RemoveListener<int, Vector2>(EventID.BattleMap_ClickableSignal_Draw, OnSignalDraw);

		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22010].BubbleEventHandler -= OnReceivePlayerState;
		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22024].BubbleEventHandler -= OnReceiveRemoteHpChange;
	}

	private void OnSignalDraw(int playerId, Vector2 posScale)
	{
		if (playerId == playerUid)
		{
			var player = CtiPlayerManager.instance.GetPlayer(playerUid);
			if (player != null)
			{
				// A negative coordinate means the signal was cleared. For example, (-1, 2) sets
				// HasSignaled false and hides the icon.
				var isInit = posScale.x >= 0 && posScale.y >= 0;
				player.HasSignaled = isInit;
				signalImage.SetActiveSafely(isInit);
			}
		}
	}

	private void OnReceiveRemoteHpChange(ProxyModelUpdateEvent bubbleevent)
	{
		// The first current value holds the player id the update concerns.
		var remoteId = (int)bubbleevent.curs[0];
		if (remoteId == playerUid)
		{
			RefreshHp();
		}
	}
	
	private void OnReceivePlayerState(ProxyModelUpdateEvent bubbleevent)
	{
		var remoteId = (int)bubbleevent.curs[0];
		if (remoteId == playerUid)
		{
			RefreshHp();
		}
	}

	public void SetPlayer(int uid)
	{
		var player = CtiPlayerManager.instance.GetPlayer(uid);
		if (player != null)
		{
			SetActive(true);

			nameText.SetTextSafely(player.name);
			this.playerUid = uid;
			RefreshHp();
			RefreshState();

			// A uid missing from teamMembers gives -1, so the number shown is GetNumber(0) and the
			// colour step is skipped.
			var index = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers.IndexOf(uid);
			teamNumText.SetTextSafely(NumericStringManager.instance.GetNumber(index + 1));

			if (index >= 0 && index < GlobalDefine.TeamMemberColor.Length)
			{
				signalImage.SetColorSafely(GlobalDefine.TeamMemberColor[index]);
			}

			signalImage.SetActiveSafely(player.HasSignaled);
		}
		else
		{
			SetActive(false);
		}

	}

	private void RefreshHp()
	{
		RemoteFightPlayerPM pm;

		if(ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(playerUid,out pm))
		{
			// An idle player counts as zero HP. If the uid has no remote entry, curHp keeps its
			// previous value.
			curHp = pm.playerState == (int)EPlayerState.E_PLAYER_ST_IDLE ? 0 : pm.hp;
		}

		// For example, 60 HP with a max of 100 gives a fill of 0.6, which takes the second colour.
		var per = curHp / maxHp;
		hpBarImage.SetFillAmountSafely(per);
		var player = CtiPlayerManager.instance.GetPlayer(playerUid);
		// Without an entity and entityActivity, the fill still updates but the colour keeps its
		// last value.
		if (player != null && player.playerEntity != null && player.playerEntity.entityActivity != null)
		{
			var life = player.playerEntity.playerState;
			// Dying overrides the threshold colours with plain red.
			if (life == EPlayerState.E_PLAYER_ST_DYING)
			{
				hpBarImage.SetColorSafely(Color.red);
			}
			else
			{
				for (var i = ColorInfos.Length - 2; i >= 0; i--)
				{
					if (per >= ColorInfos[i].value)
					{
						hpBarImage.SetColorSafely(ColorInfos[i].color);
						break;
					}
				}
			}
		}
	}

    private void RefreshState()
    {
        //显示跳伞状态
        RemoteFightPlayerPM state;
        EPlayerState life;
        EPlayerState driving;
        CtiPlayerHandle player = CtiPlayerManager.instance.GetPlayer(playerUid);
        // A player that is not valid, or has no remote state, is shown as Dead.
        if (!CtiUtility.IsPlayerValid(player) || !ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(playerUid, out state))
        {
            this.ChangeState(EStateWidget.Dead);
        }
        else
        {
            life = (EPlayerState)state.playerState;
            switch (life)
            {
                case EPlayerState.E_PLAYER_ST_IDLE:
                    this.ChangeState(EStateWidget.Dead);
                    return;
                default:
                    // Flying is checked before the vehicle and dying cases, so it takes precedence
                    // over them.
                    if (player.playerEntity.gameState == EnumPlayerState.E_PLAYER_STATE_FLY)
                    {
                        this.ChangeState(EStateWidget.Plane);
                        return;
                    }

                    driving = life;

                    switch (driving)
                    {
                        case EPlayerState.E_PLAYER_ST_DRIVING:
                        case EPlayerState.E_PLAYER_ST_PASSENGER:
                            ChangeState(EStateWidget.Driving);
                            break;
                        case EPlayerState.E_PLAYER_ST_DYING:
                            ChangeState(EStateWidget.Aid);
                            break;
                        default:
                            ChangeState(EStateWidget.None);
                            break;
                    }
                    break;
            }
        }
    }
	
	private void Update()
	{
		// The state is polled every frame; ChangeState's guard keeps unchanged states from
		// re-toggling children.
		RefreshState();
	}

	private void ChangeState(EStateWidget widget)
	{
		if (curState != widget)
		{
			curState = widget;

			// Without an inventory, the new state is only recorded.
			if (stateInventory != null)
			{
				for (var i = 0; i < stateInventory.Count; i++)
				{
					// Only the child at the enum's index stays active, so None activates child 0
					// if it exists.
					stateInventory.Get(i).SetActiveSafely(i == (int)widget);
				}
			}
		}
	}
}
