/*
 * Builds and runs the end-of-match result window. CreateWindow loads the prefab and attaches the
 * panel, and Init binds the widgets and buttons. ShowResult then fills rank, kills, survival time,
 * silver and team rows from the fight scene result. ShowResult and FinalSettle share the cached
 * rank, player map and silver amount, so a later FinalSettle can replace the first view and
 * broadcast Settlement_Ready. FinalSettle runs either from a direct call or when a state update
 * finds the team dead. Init must run UpdateLimitText first, because it sets the hat, mvp and limit
 * state that the silver text reads.
 */
using UnityEngine;
using UnityEngine.UI;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Game.Entity;
using Chiji.Game.Data;
using Chiji.Game.Player;
using Chiji.cache.proxy_model;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using System.Collections.Generic;

public class SettlementPanel : UIComponent
{
	const string windowPath = "Exporter/UI/Settlement/Prefabs/SettlementPanel";

	/// <summary>
	/// Each value is a slot index into the prefab's GameObjectInventory, so the order here must
	/// match the slot order; moving an entry rebinds a different widget.
	/// </summary>
	enum EWidget
	{
		RankRoot,
		CurRankText,
		MaxRankText,
		TitleText,
		KillRoot,
		KillNumText,
		CauseRoot,
		ReturnBtn,
		WatchBtn,
		SilverCountText,
		LimitText,
		TeamList,
		PlayerFlag,
		PlayerNameText,
		AliveTimeText,
		CauseTextRoot,
		CauseText,
		ComplainPanel,
		ComplainBtn
	}

	GameObject rankRoot;
	GameObject killRoot;
	GameObject watchBtn;
	GameObject teamRoot;
	GameObject causeTextRoot;

	LocalizationText titleText;
	Text killNumText;
	Text aliveTimeText;
	Text curRankText;
	Text maxRankText;
	Text playerNameText;
	Text silverCountText;
	Text limitText;
	Text causeText;
	Image flagIconImage;
	BattleKillNotifyCell notifyCell;

	/// <summary>
	/// InitTeamPanel fills this from the TeamList inventory in slot order. SetPlayers puts the host
	/// in slot 0 and hides the unused slots after the last player.
	/// </summary>
	TeamMemberCell[] cells = new TeamMemberCell[4];

	/// <summary>
	/// isWin and isFinished decide in Update whether the watch button can show. UpdateLimitText
	/// sets isLimited, and UpdateSilverCountText reads it.
	/// </summary>
	bool isWin;
	bool isFinished;
	bool isLimited;

	/// <summary>
	/// Starts as the result's Cash2, and each FinalSettle call adds its amendCoin;
	/// UpdateSilverCountText splits this total into base and bonus.
	/// </summary>
	int cachedCash2;
	int cachedRank;
	/// <summary>
	/// Kept so OnPlayerStateChanged can finalize with the same rank and roster after ShowResult has
	/// returned.
	/// </summary>
	Dictionary<int, SettlementPlayer> cachedPlaeyrMap;
	UpHatInfo upHat; // 帽子信息
	io.dranonix.chiji.fbs.Mvp mvp; // 月卡信息

	SettlementComplainPanel complainPanel;
	GameObject complainBtn;
	/// <summary>
	/// Taken from result.WhoKillYou; a complaint event only hides the complain button when its id
	/// matches this value.
	/// </summary>
	int killerId;

	const int winTextId = 19056;
	const int loseTextId = 19055;
	const int continueTextId = 18089;

	/// <summary>
	/// Indexed by the int value that AdaptUtility.AdaptDeadCause returns. GetDeadCause formats
	/// nothing when that index is past the end of the table.
	/// </summary>
	static readonly int[] textIds = new int[]
	{ 
		20005,  // DeadCause_Killby_Weapon,
		20006,  // DeadCause_Killby_HeadShot,
		20008,  // DeadCause_Killby_Falling,
		20012,  // DeadCause_Killby_PoisonZone,
		20007,  // DeadCause_Killby_HeadShot_SniperRifle,
		20005,	// DeadCause_Killby_Explosion,
		0,
		0,
		0,
		0,
		0,
		0,
	};


	/// <summary>
	/// Loads the window from windowPath, adds this component to its GameObject at runtime, and
	/// passes the window to Initialize before returning the panel.
	/// </summary>
	public static SettlementPanel CreateWindow()
	{
		UIWindow window = UIWindowManager.instance.CreateWindow(windowPath, false);
		SettlementPanel panel = window.gameObject.AddComponent<SettlementPanel>();
		panel.Initialize(window);

		return panel;
	}

	/// <summary>
	/// Finds every widget by slot index and initializes child components with the same m_window. It
	/// also hooks the three button clicks and reports the battle end to analytics.
	/// </summary>
	protected override bool Init()
	{
		GameObjectInventory wis = GetComponent<GameObjectInventory>();

		rankRoot = wis.Get((int)EWidget.RankRoot);
		killRoot = wis.Get((int)EWidget.KillRoot);

		titleText = wis.GetComponent<LocalizationText>((int)EWidget.TitleText, false);
		titleText.Initialize(m_window);

		killNumText = wis.GetComponent<Text>((int)EWidget.KillNumText, false);
		aliveTimeText = wis.GetComponent<Text>((int)EWidget.AliveTimeText, false);
		curRankText = wis.GetComponent<Text>((int)EWidget.CurRankText, false);
		maxRankText = wis.GetComponent<Text>((int)EWidget.MaxRankText, false);
		playerNameText = wis.GetComponent<Text>((int)EWidget.PlayerNameText, false);
		flagIconImage = wis.GetComponent<Image>((int)EWidget.PlayerFlag, false);
		silverCountText = wis.GetComponent<Text>((int)EWidget.SilverCountText, false);
		limitText = wis.GetComponent<Text>((int)EWidget.LimitText, false);
		causeText = wis.GetComponent<Text>((int)EWidget.CauseText, false);
		notifyCell = wis.AddComponent<BattleKillNotifyCell>((int)EWidget.CauseRoot);
		notifyCell.Initialize(m_window);
		causeTextRoot = wis.Get((int)EWidget.CauseTextRoot);

		complainPanel = wis.AddComponent<SettlementComplainPanel>((int)EWidget.ComplainPanel);
		complainPanel.Initialize(m_window);
		complainBtn = wis.Get((int)EWidget.ComplainBtn);
		UIEventListener.Get(complainBtn).SetEvent(UIEventType.PointerClick, OnComplainBtnClicked);

		GameObject returnBtn = wis.Get((int)EWidget.ReturnBtn);
		UIEventListener.Get(returnBtn).SetEvent(UIEventType.PointerClick, OnReturnBtnClicked);
		watchBtn = wis.Get((int)EWidget.WatchBtn);
		UIEventListener.Get(watchBtn).SetEvent(UIEventType.PointerClick, OnWatchBtnClicked);
		teamRoot = wis.Get((int)EWidget.TeamList);
		// The TeamList widget holds its own inventory, and each slot in it becomes one team member
		// cell.
		InitTeamPanel(wis.GetComponent<GameObjectInventory>((int)EWidget.TeamList, false));

		// Must run before ShowResult, because UpdateSilverCountText relies on the upHat, mvp and
		// isLimited values set here.
		UpdateLimitText();

		// Adjust Track
		AdjustCtrl.instance.TrackEvent("ADJUST_EVENT_TOKEN");
        AdjustCtrl.instance.EventBattleEndCount();
        Umeng.Analytics.Event("BattleEnd");
		return base.Init();
	}

	/// <summary>
	/// Subscribes to the panel events and to two proxy model bubble handlers looked up by key.
	/// RemoveListener has to detach the same delegates under the same keys.
	/// </summary>
	protected override void RegisterListener()
	{
		EventManager.instance.RegisterListener(EventID.SettlementPanel_Opened, OnPanelOpened);
		EventManager.instance.RegisterListener(EventID.SettlementPanel_Closed, OnPanelClosed);
		EventManager.instance.RegisterListener<int>(EventID.SettlementPanel_Complain_Successfully, OnComplainSuccessfully);

		// 银币(金星星)
		var player = ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20046];
		player.BubbleEventHandler += OnWeaklyCash2Update;

		var player2 = ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22010];
		player2.BubbleEventHandler += OnPlayerStateChanged;
	}

	protected override void RemoveListener()
	{
		EventManager.instance.RemoveListener(EventID.SettlementPanel_Opened, OnPanelOpened);
		EventManager.instance.RemoveListener(EventID.SettlementPanel_Closed, OnPanelClosed);
		EventManager.instance.RemoveListener<int>(EventID.SettlementPanel_Complain_Successfully, OnComplainSuccessfully);

		var player = ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20046];
		player.BubbleEventHandler -= OnWeaklyCash2Update;

		var player2 = ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22010];
		player2.BubbleEventHandler -= OnPlayerStateChanged;
	}

	/// <summary>
	/// Runs on every update from that handler. Each time IsTeamDead holds, FinalSettle runs again
	/// with the cached rank and map and no extra silver.
	/// </summary>
	void OnPlayerStateChanged(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
	{
		if (IsTeamDead())
		{
			FinalSettle(cachedRank, 0, cachedPlaeyrMap);
		}
	}

	void OnWeaklyCash2Update(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
	{
		UpdateLimitText();
	}

	/// <summary>
	/// Builds the limit text as value/limit, adding (+bonus) when the hat or mvp raise the limit.
	/// Example: WeekSilverLimit 1000, coinLimitPlus 100 and MaxSilverPlus 0.2 give plusCoin 300.
	/// With weeklyEarnCash2 at 450 the text is "450/1000(+300)"; once capped, the value becomes the
	/// raised cap, giving "1300/1000(+300)".
	/// </summary>
	void UpdateLimitText()
	{
		var player = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
		var result = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().result;

		int value = 0;

		// 帽子信息
		upHat = UpHatPanel.GetHatInfo(player.hatLevel);

		// 月卡信息
		mvp = MonthCardPanel.getMvp();

		int plusCoin = 0;

		if (upHat != null)
		{
			plusCoin += upHat.coinLimitPlus;
		}

		// A null ByteBuffer is treated as having no mvp, so its bonus is left out.
		if (mvp.ByteBuffer != null)
		{
			plusCoin += (int)(StaticDataManager.instance.GetFightSceneConfig().WeekSilverLimit * mvp.MaxSilverPlus);
		}

		// Without a player or a result, value stays 0 and isLimited keeps its earlier value.
		if (player != null && result != null)
		{
			isLimited = result.IsCash2WeeklyMax;

			if (isLimited)
			{
				value = StaticDataManager.instance.GetFightSceneConfig().WeekSilverLimit + plusCoin;
			}
			else
			{
				value = player.weeklyEarnCash2;
			}
		}
		if (plusCoin > 0)
		{
			limitText.text = value + "/" + StaticDataManager.instance.GetFightSceneConfig().WeekSilverLimit + "(+" + plusCoin + ")";
		}
		else
		{
			limitText.text = value + "/" + StaticDataManager.instance.GetFightSceneConfig().WeekSilverLimit;
		}
	}

	void OnPanelOpened()
	{
		SetActive(true);
	}

	void OnPanelClosed()
	{
		SetActive(false);
	}

	void OnComplainSuccessfully(int playerId)
	{
		if (playerId == killerId)
		{
			complainBtn.SetActive(false);
		}
	}

	/// <summary>
	/// Besides closing the panel and broadcasting the quit, this saves the guide progress setting.
	/// </summary>
	void OnReturnBtnClicked(UIEvent e)
	{
		SetActive(false);
		EventManager.instance.BroadCast(EventID.Settlement_Quit);

		// 保存
		SettingManager.instance.SetEnum(ESettingType.GuideProgress, 2);
	}

	void OnWatchBtnClicked(UIEvent e)
	{
		SetActive(false);
		EventManager.instance.BroadCast(EventID.Watch_Next_Teammate);
	}

	void OnComplainBtnClicked(UIEvent e)
	{
		complainPanel.Show(killerId);
	}

	/// <summary>
	/// 显示战斗结算界面
	/// </summary>
	public void ShowResult(Dictionary<int, SettlementPlayer> playerMap)
	{
		// Caches the map and rank for a later FinalSettle, then fills the whole view from the
		// fight scene result.
		cachedPlaeyrMap = playerMap;

		var result = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().result;

		cachedRank = result.Rank;
		isWin = result.Rank == 1;

		killerId = result.WhoKillYou;
		// The complain button appears only when the killer id is not the host and is found among
		// the remote players.
		if (killerId != CtiPlayerManager.instance.HostPlayerID && ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.ContainsKey(killerId))
		{
			complainBtn.SetActiveSafely(true);
		}

		if (isWin)
		{
			titleText.Id = winTextId;
			watchBtn.SetActive(false);
			notifyCell.SetActive(false);
			causeTextRoot.SetActive(false);
		}
		else
		{
			// A map with more than one player gets the continue title; a solo map gets the loss
			// title.
			if (playerMap.Count > 1)
			{
				titleText.Id = continueTextId;
			}
			else
			{
				titleText.Id = loseTextId;
			}

			// Any weapon id with a kill type other than VehicleLeave shows the kill notification
			// cell; any other case shows a localized cause sentence. The pooled info goes back to
			// the pool right after SetInfo.
			if (result.WeaponRId > 0 && result.KillBy != KillByType.VehicleLeave)
			{
				notifyCell.SetActive(true);
				causeTextRoot.SetActive(false);
				BattleKillNotifyInfo info = Singleton<SmartReferencePool>.instance.Fetch<BattleKillNotifyInfo>(32, 4);
				info.Adapt(result);
				notifyCell.SetInfo(info);
				info.Release();
			}
			else
			{
				notifyCell.SetActive(false);
				causeTextRoot.SetActive(true);
				causeText.text = GetDeadCause(result.WhoKillYou, result.WeaponRId, result.IsHitHead, result.KillBy);
			}
		}

		// A solo result shows kills and rank right away with no watch button. A team result hides
		// both until FinalSettle brings the rank back.
		if (playerMap.Count <= 1)
		{
			killRoot.SetActive(true);
			rankRoot.SetActive(true);
			watchBtn.SetActive(false);
		}
		else
		{
			killRoot.SetActive(false);
			rankRoot.SetActive(false);
			watchBtn.SetActive(true);
		}
		
		SetPlayers(playerMap);

		cachedCash2 = result.Cash2;
		UpdateSilverCountText();
		killNumText.text = NumericStringManager.instance.GetNumber(result.KillCount);
		aliveTimeText.text = NumericStringManager.instance.GetTime(result.SurvivalTime);

		curRankText.text = NumericStringManager.instance.GetNumber(result.Rank);
		maxRankText.text = NumericStringManager.instance.GetNumber(ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().totalRank);
		playerNameText.text = CtiPlayerManager.instance.HostPlayer.name;
		flagIconImage.sprite = UISpriteUtility.GetNationSprite(ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().nation);

		// ----------------------- 我方全死 -----------------------
		if (IsTeamDead())
		{
			FinalSettle(result.Rank, 0, playerMap);
		}
	}

	/// <summary>
	/// Sets the final team result. It replaces the rank, adds amendCoin to the cached silver and
	/// picks only the win or loss title, never the continue title. It also sets isFinished so
	/// Update keeps the watch button hidden, and refreshes the rows when a map is given.
	/// Settlement_Ready is broadcast on every call. Example: cachedCash2 200 plus amendCoin 50
	/// gives 250, which UpdateSilverCountText then splits.
	/// </summary>
	public void FinalSettle(int teamRank, int amendCoin, Dictionary<int, SettlementPlayer> playerMap)
	{
		// 初始化
		cachedRank = teamRank;
		cachedPlaeyrMap = playerMap;

		isFinished = true;
		watchBtn.SetActive(false);
		rankRoot.SetActive(true);

		curRankText.text = NumericStringManager.instance.GetNumber(teamRank);
		cachedCash2 += amendCoin;
		UpdateSilverCountText();

		isWin = teamRank == 1;
		if (isWin)
		{
			titleText.Id = winTextId;
		}
		else
		{
			titleText.Id = loseTextId;
		}

		if (playerMap != null)
		{
			SetPlayers(playerMap);
		}

		EventManager.instance.BroadCast(EventID.Settlement_Ready);
	}

	/// <summary>
	/// Splits cachedCash2 into base silver and bonus. The hat reward is a flat amount, and the mvp
	/// share is worked out as total = base × (1 + EverySilver) on what is left after the hat.
	/// Example: 330 total, coinReward 30 and EverySilver 0.5 give (int)(0.5 × 300 / 1.5) = 100, so
	/// the bonus is 130 and the text is "200(+130)". At the weekly limit, only the total is shown.
	/// </summary>
	void UpdateSilverCountText()
	{
		// 戴帽子并且订阅月卡
		if (upHat != null || mvp.ByteBuffer != null)
		{
			if (!isLimited)
			{
				int rewardsCoin = 0;

				// 加上帽子奖励的银币
				if (upHat != null)
				{
					rewardsCoin += upHat.coinReward;
				}

				// 加上月卡奖励的银币并且计算
				if (mvp.ByteBuffer != null)
				{
					rewardsCoin += (int)(mvp.EverySilver * (cachedCash2 - rewardsCoin) / (1f + mvp.EverySilver));
				}

				int baseCoin = cachedCash2 - rewardsCoin;
				// Handles a bonus larger than the total. Example without mvp: cachedCash2 20 and
				// coinReward 30 give base 0 and bonus 20.
				if (baseCoin < 0)
				{
					rewardsCoin = cachedCash2;
					baseCoin = 0;
				}

				string defaultStr = NumericStringManager.instance.GetNumber(baseCoin);
				if (rewardsCoin > 0)
				{
					defaultStr += string.Format("(+{0}）", NumericStringManager.instance.GetNumber(rewardsCoin));
				}
				silverCountText.text = defaultStr;
			}
			else
			{
				// 达到上限不加帽子
				silverCountText.text = NumericStringManager.instance.GetNumber(cachedCash2);
			}
		}
		else
		{
			// 不戴帽子并且没有订阅月卡
			silverCountText.text = NumericStringManager.instance.GetNumber(cachedCash2);
		}
	}

	/// <summary>
	/// Counts the team as dead when no team member found in remotePlayers has a nonzero
	/// playerState. Members missing from remotePlayers are skipped, so an empty list or a list with
	/// no matches counts as dead.
	/// </summary>
	bool IsTeamDead()
	{
		Google.Protobuf.Collections.RepeatedField<int> list = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers;
		for (int i = 0; i < list.Count; i++)
		{
			RemoteFightPlayerPM pm;
			if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(list[i], out pm))
			{
				if (pm.playerState != 0)
				{
					return false;
				}
			}
		}

		return true;
	}

	string GetDeadCause(int killerId, int weaponRid, bool isHitHead, KillByType killType)
	{
		string cause = string.Empty;
		string killerName = string.Empty;
		string weaponName = string.Empty;

		// Dying becomes Weapon when a weapon id exists and PoisonZone when it does not;
		// VehicleLeave is reported as Falling.
		if (killType == KillByType.Dying)
		{
			if (weaponRid > 0)
			{
				killType = KillByType.Weapon;
			}
			else
			{
				killType = KillByType.PoisonZone;
			}
		}
		else if (killType == KillByType.VehicleLeave)
		{
			killType = KillByType.Falling;
		}

		// Killer and weapon names are looked up only for Normal and Explosion kills; every other
		// kind is formatted with empty names.
		if (killType == KillByType.Normal || killType == KillByType.Explosion)
		{
			RemoteFightPlayerPM pm;
			if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(killerId, out pm))
			{
				killerName = pm.nickname;
			}

			var curItem = ItemDataManager.instance.GetItem(weaponRid);
			if (curItem != null)
			{
				weaponName = curItem.msName;
			}
		}

		// The kill kind and the headshot flag choose the table index. The format gets the killer
		// name as {0}, an empty {1} and the weapon name as {2}.
		int typeValue = (int)AdaptUtility.AdaptDeadCause(killType, isHitHead);
		if (typeValue < textIds.Length)
		{
			string fmt = StaticDataManager.instance.GetLocalizationText(textIds[typeValue]);
			cause = string.Format(fmt, killerName, string.Empty, weaponName);
		}

		return cause;
	}

	/// <summary>
	/// Shows the team list only when there is more than one player. The host goes in cell 0 if
	/// present, the others follow in dictionary enumeration order, and leftover cells are hidden.
	/// Example: three players including the host fill cells 0 to 2 and hide cell 3.
	/// </summary>
	public void SetPlayers(Dictionary<int, SettlementPlayer> playerMap)
	{
		if (playerMap == null)
		{
			return;
		}

		teamRoot.SetActive(playerMap.Count > 1);

		int index = 0;

		// Host player must be the first 
		SettlementPlayer host;
		if (playerMap.TryGetValue(CtiPlayerManager.instance.HostPlayerID, out host))
		{
			cells[index].SetPlayer(host);
			++index;
		}

		var enumerator = playerMap.GetEnumerator();
		while (enumerator.MoveNext())
		{
			if (enumerator.Current.Key == CtiPlayerManager.instance.HostPlayerID)
			{
				continue;
			}

			cells[index].SetPlayer(enumerator.Current.Value);
			++index;
		}

		for (; index < cells.Length; ++index)
		{
			cells[index].SetActive(false);
		}

		enumerator.Dispose();
	}

	void InitTeamPanel(GameObjectInventory inventory)
	{
		for (int i = 0; i < inventory.Count; ++i)
		{
			TeamMemberCell cell = inventory.AddComponent<TeamMemberCell>(i);
			cell.Initialize(m_window);
			cells[i] = cell;
		}
	}

	/// <summary>
	/// Every frame, the watch button shows only when the result is neither a win nor finished and
	/// some team member has an entity that is not Dead. This means it replaces the watchBtn state
	/// set by ShowResult and FinalSettle on the frames that follow.
	/// </summary>
	void Update()
	{
		List<CtiPlayerHandle> list = CtiPlayerManager.instance.TeamMemberList;

		bool showWatchBtn = false;

		if (!isWin && !isFinished)
		{
			for (int i = 0; i < list.Count; ++i)
			{
				if (list[i].playerEntity != null && list[i].playerEntity.playerState != EPlayerFightState.Dead)
				{
					showWatchBtn = true;
				}
			}
		}

		watchBtn.SetActive(showWatchBtn);
	}

	/// <summary>
	/// One roster row showing name, kills and nation flag, with an add-friend button for players
	/// who are not the host and not already friends.
	/// </summary>
	class TeamMemberCell : UIComponent
	{
		enum EWidget
		{
			FlagImage,
			NameText,
			KillText,
			AddBtn
		}

		Image flagImage;
		Text nameText;
		Text killText;
		GameObject addBtn;
		SettlementPlayer player;

		protected override bool Init()
		{
			GameObjectInventory wis = GetComponent<GameObjectInventory>();
			flagImage = wis.GetComponent<Image>((int)EWidget.FlagImage, false);
			nameText = wis.GetComponent<Text>((int)EWidget.NameText, false);
			killText = wis.GetComponent<Text>((int)EWidget.KillText, false);
			addBtn = wis.Get((int)EWidget.AddBtn);
			UIEventListener.Get(addBtn).SetEvent(UIEventType.PointerClick, OnAddBtnClicked);
			return base.Init();
		}

		/// <summary>
		/// Sends an invitation request for this row's player to the lobby client, shows a
		/// confirmation message and broadcasts the add-friend event. It then hides the button until
		/// SetPlayer runs again.
		/// </summary>
		void OnAddBtnClicked(UIEvent e)
		{
			Io.Dranonix.ChijiProtocol.Pb.AddInvitationParam param = new Io.Dranonix.ChijiProtocol.Pb.AddInvitationParam();
			param.PlayerUId = player.playerId;
			Chiji.Network.Packet packet = Chiji.Network.Packet.New(8026, param);
			Chiji.Network.CtiBaseNetworkClient<Chiji.Network.CtiLobbyClient>.instance.Send(packet);

			MessageBox.Show(19059, 18037, EMsgBtnType.Confirm, null);
			EventManager.instance.BroadCast(EventID.EVT_ADD_FRIEND_FROM_FIGHT_RESULT);
            addBtn.SetActive(false);
		}

		public void SetPlayer(SettlementPlayer player)
		{
			SetActive(true);
			this.player = player;
			nameText.text = player.playerName;
			killText.text = NumericStringManager.instance.GetNumber(player.killCount);

			flagImage.sprite = UISpriteUtility.GetNationSprite(player.nation);

			addBtn.SetActive(player.playerId != CtiPlayerManager.instance.HostPlayerID && !ProxyModelManager.instance.chijiProxyModelHandler().SNSDataPM().friends.ContainsKey(player.playerId));
		}
	}
}
