/*
 * Builds a chat log out of pooled bubble and time-line cells cloned from three hidden template
 * widgets. Incoming messages go to the left pool, the player's own messages to the right pool, and
 * time stamps to a third pool. Each Set call reuses the head of its pool if that cell is hidden,
 * and clones the template otherwise. It then appends the cell to the end of both the list and the
 * sibling order, so it appears last. ResetAllMessage hides every cell so the next messages reuse
 * them in order.
 */
using Chiji.cache.proxy_model;
using Chiji.Gameplay;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class BubbleComponent : UIBase<BubbleComponent>
{
	enum EWidget
	{
		LeftBubble,
		RightBubble,
		TimeLine
	}

	private LayoutElement LeftBubble;
	private LayoutElement rightBubble;
	private LayoutElement timeCell;

	private List<BubbleCell> LeftBubbleList = new List<BubbleCell>();
	private List<BubbleCell> RightBubbleList = new List<BubbleCell>();
	private List<TimeLineCell> timeCellList = new List<TimeLineCell>();

	protected override void SetUIObject()
	{
		// Templates are hidden and ignored by layout, so only their clones appear in the log.
		LeftBubble = inventory.AddComponent<LayoutElement>((int)EWidget.LeftBubble);
		LeftBubble.ignoreLayout = true;
		LeftBubble.gameObject.SetActive(false);
		rightBubble = inventory.AddComponent<LayoutElement>((int)EWidget.RightBubble);
		rightBubble.ignoreLayout = true;
		rightBubble.gameObject.SetActive(false);
		timeCell = inventory.AddComponent<LayoutElement>((int)EWidget.TimeLine);
		timeCell.ignoreLayout = true;
		timeCell.gameObject.SetActive(false);
		base.SetUIObject();
	}

	/// <summary>
	/// 重置，隐藏所有气泡
	/// </summary>
	public void ResetAllMessage()
	{
		for (int i = 0; i < LeftBubbleList.Count; i++)
		{
			LeftBubbleList[i].SetActive(false);
		}
		for (int i = 0; i < RightBubbleList.Count; i++)
		{
			RightBubbleList[i].SetActive(false);
		}
		for (int i = 0; i < timeCellList.Count; i++)
		{
			timeCellList[i].SetActive(false);
		}
	}

	public void SetLeftBubble(BubbleType type,int rid,string bubble)
	{
		BubbleCell cell;
		// Only the list head is checked. After ResetAllMessage on cells A, B and C, three messages
		// reuse A, B and C in turn, each moving to the tail. A fourth message finds A active at
		// the head and clones a new cell.
		if (LeftBubbleList.Count > 0 && LeftBubbleList[0].gameObject.activeSelf == false)
		{
			cell = LeftBubbleList[0];
			LeftBubbleList.RemoveAt(0);
			// Moves the reused cell to the bottom of the log, matching its new place at the tail
			// of the list.
			cell.transform.SetAsLastSibling();
		}
		else
		{
			cell = GameObject.Instantiate(LeftBubble.gameObject, this.gameObject.transform).AddComponent<BubbleCell>();
			cell.Initialize(m_window);
		}
		LeftBubbleList.Add(cell);
		cell.SetActive(true);
		switch (type)
		{
			case BubbleType.Friend:
				cell.SetBubbleFriend(rid, bubble);
				break;
			case BubbleType.Team:
				cell.SetBubbleTeam(rid, bubble);
				break;
			case BubbleType.World:
				break;
			default:
				break;
		}
	}

	public void SetRightBubble(string bubble)
	{
		BubbleCell cell;
		if (RightBubbleList.Count > 0 && RightBubbleList[0].gameObject.activeSelf == false)
		{
			cell = RightBubbleList[0];
			RightBubbleList.RemoveAt(0);
			cell.transform.SetAsLastSibling();
		}
		else
		{
			cell = GameObject.Instantiate(rightBubble.gameObject, this.gameObject.transform).AddComponent<BubbleCell>();
			cell.Initialize(m_window);
		}
		RightBubbleList.Add(cell);
		cell.SetActive(true);
		cell.SetBubbleMine(bubble);
	}

	public void SetTimeLime()
	{
		TimeLineCell cell;
		if (timeCellList.Count > 0 && timeCellList[0].gameObject.activeSelf == false)
		{
			cell = timeCellList[0];
			timeCellList.RemoveAt(0);
			cell.transform.SetAsLastSibling();
		}
		else
		{
			cell = GameObject.Instantiate(timeCell.gameObject, this.gameObject.transform).AddComponent<TimeLineCell>();
			cell.Initialize(m_window);
		}
		timeCellList.Add(cell);
		cell.SetActive(true);
		cell.SetTimeLine("xxxxxxxxxxx");
	}
}
