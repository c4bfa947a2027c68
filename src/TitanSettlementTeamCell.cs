/*
 * Lists one team's members on the Titan settlement screen, with their team score and a win or lose
 * banner. The isHost flag, set by the two-argument Initialize, decides the members. They come
 * either from the host's team list or from every remote player outside it. Init collects each
 * member's stats, sums the scores and sorts by score. It then hands the members to cells created
 * on the existing child rows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using System;
using Chiji.cache.proxy_model;
using Chiji.Gameplay.Utilities;

public class TitanSettlementTeamCell : UIComponent
{
	enum EWidget
	{
		WinRoot,
		LoseRoot,
		MemberRoot,
		ResultText,
		ScoreText
	}

	private const int winTextId = 16135;
	private const int loseTextId = 16136;

	private GameObject winRoot;
	private GameObject loseRoot;
	private LocalizationText resultText;
	private Text scoreText;

	public bool IsHostWin
	{
		set
		{
			// Each side's result is relative to the host. If the host lost (false), the opposing
			// cell (isHost false) gets true and shows the win banner.
			bool isWin = value == isHost;
			resultText.Id = isWin ? winTextId : loseTextId;
			winRoot.SetActive(isWin);
			loseRoot.SetActive(!isWin);
		}
	}

	private List<int> memberList;
	private bool isHost = false;

	public void Initialize(UIWindow window, bool isHost)
	{
		this.isHost = isHost;
		this.Initialize(window);
	}

	protected override bool Init()
	{
		var hostInfo = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM();
		var hostMemberList = new List<int>(hostInfo.teamMembers);

		if (isHost)
		{
			memberList = hostMemberList;
		}
		else
		{
			memberList = new List<int>();
			var fightSceneData = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM();
			foreach (var p in fightSceneData.remotePlayers)
			{
				if (!hostMemberList.Contains(p.Key))
					memberList.Add(p.Key);
			}
		}

		var gos = GetComponent<GameObjectInventory>();
		winRoot = gos.Get((int)EWidget.WinRoot);
		loseRoot = gos.Get((int)EWidget.LoseRoot);
		resultText = gos.GetComponent<LocalizationText>((int)EWidget.ResultText);
		this.resultText.Initialize(this.m_window);
		scoreText = gos.GetComponent<Text>((int)EWidget.ScoreText);

		var memberRoot = gos.GetComponent<Transform>((int)EWidget.MemberRoot);

		int teamScore = 0;
		List<TitanSettlementTeamMemberInfo> sortedInfo = new List<TitanSettlementTeamMemberInfo>(memberList.Count);
		for (int i = 0; i < memberList.Count; ++i)
		{
			RemoteFightPlayerPM data;
			// Members missing from remotePlayers are skipped and add nothing to the team score.
			if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(memberList[i], out data))
			{
				TitanSettlementTeamMemberInfo info = new TitanSettlementTeamMemberInfo();
				info.playerId = data.uid;
				info.nation = data.nation;
				info.score = data.score;
				info.killCount = data.killCount;
				info.destroyCount = data.killTitanCount;
				info.name = data.nickname;
				sortedInfo.Add(info);
				teamScore += data.score;
			}
		}
		scoreText.text = NumericStringManager.instance.GetNumber(teamScore);

		sortedInfo.Sort(OnSort);

		for (int i = 0; i < memberRoot.childCount; ++i)
		{
			var child = memberRoot.GetChild(i);
			if (i < sortedInfo.Count)
			{
				var cell = child.gameObject.AddComponent<TitanSettlementTeamMemberCell>();
				cell.Initialize(m_window);
				// After sorting, index 0 is the MVP and the rank is the index plus 1. Scores 300,
				// 500 and 100 become 500 (rank 1, MVP), 300 and 100, with a team score of 900.
				sortedInfo[i].isMvp = (i == 0);
				sortedInfo[i].noun = i + 1;
				cell.SetPlayer(sortedInfo[i]);
			}
			else
			{
				// Rows beyond the member count are hidden, and members beyond the row count get no
				// row.
				child.SetActiveSafely(false);
			}
		}

		IsHostWin = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().titanResult.IsWin;

		return base.Init();
	}

	private int OnSort(TitanSettlementTeamMemberInfo x, TitanSettlementTeamMemberInfo y)
	{
		// Sorts by score in descending order. Equal scores return 0, and List.Sort is not stable,
		// so tied members may appear in any order.
		if (x.score > y.score)
			return -1;
		else if (x.score < y.score)
			return 1;
		else
			return 0;
	}
}
