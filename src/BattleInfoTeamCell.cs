/*
 * Shows one team's member slots and its summed score inside the battle info panel. The isHost flag
 * picks the team: either the host's team member IDs, or every remote player not in that team. Init
 * builds the member list, fills the child slots under the member root and computes the score.
 * After that, any event on handler 22042 whose first ID is in the list recomputes the score.
 */
using Chiji.cache.proxy_model;
using Chiji.Game.Player;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using System.Collections.Generic;
using UnityEngine.UI;

public class BattleInfoTeamCell : UIComponent
{
	private enum EWidget
	{
		ScoreText,
		MemberRoot
	}

	private Text scoreText;

	private List<int> memberList;

	private bool isHost;

	public void Initialize(UIWindow window, bool isHost)
	{
		// isHost is assigned before the base Initialize call because Init branches on it.
		this.isHost = isHost;
		Initialize(window);
	}

	protected override bool Init()
	{
		// The List constructor copies the team member IDs, so memberList does not share the proxy
		// model's collection.
		List<int> list = new List<int>(Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers);
		if (isHost)
		{
			memberList = list;
		}
		else
		{
			// Example: host team {1,2} and remote players {1,2,3,4} give memberList {3,4}.
			memberList = new List<int>();
			Dictionary<int, RemoteFightPlayerPM>.Enumerator enumerator = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.GetEnumerator();
			while (enumerator.MoveNext())
			{
				if (!list.Contains(enumerator.Current.Key))
				{
					memberList.Add(enumerator.Current.Key);
				}
			}
		}
		GameObjectInventory component = GetComponent<GameObjectInventory>();
		scoreText = component.GetComponent<Text>(0);
		UnityEngine.Transform component2 = component.GetComponent<UnityEngine.Transform>(1);
		// Each child under the member root is one slot. The first memberList.Count slots get a
		// member cell in list order and the rest are hidden. Members beyond the slot count get no
		// cell.
		for (int i = 0; i < component2.childCount; i++)
		{
			UnityEngine.Transform child = component2.GetChild(i);
			if (i < memberList.Count)
			{
				BattleInfoTeamMemberCell battleInfoTeamMemberCell = child.gameObject.AddComponent<BattleInfoTeamMemberCell>();
				battleInfoTeamMemberCell.Initialize(m_window);
				battleInfoTeamMemberCell.SetPlayer(memberList[i]);
			}
			else
			{
				MonoExtension.SetActiveSafely(child, false);
			}
		}
		UpdateScoreText();
		return base.Init();
	}

	protected override void RegisterListener()
	{
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22042].BubbleEventHandler += OnScoreUpdate;
		base.RegisterListener();
	}

	protected override void RemoveListener()
	{
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22042].BubbleEventHandler -= OnScoreUpdate;
		base.RemoveListener();
	}

	private void OnScoreUpdate(ProxyModelUpdateEvent bubbleevent)
	{
		// Only updates whose first ID belongs to this team trigger a full recount.
		if (memberList.Contains(bubbleevent.curs[0]))
		{
			UpdateScoreText();
		}
	}

	private void UpdateScoreText()
	{
		int num = 0;
		// Sums score over the team. An ID with no remotePlayers entry adds nothing, so an empty
		// team shows 0.
		for (int i = 0; i < memberList.Count; i++)
		{
			if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(memberList[i], out var value))
			{
				num += value.score;
			}
		}
		scoreText.text = Singleton<NumericStringManager>.instance.GetNumber(num);
	}
}
