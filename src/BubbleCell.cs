/*
 * Fills one chat bubble with a speaker's avatar, name and message, then sizes the bubble to fit
 * the text. BubbleComponent creates or reuses cells and calls a SetBubble method. Each method
 * reads the speaker from a different source: the local player, the friend container by rid, or the
 * team-mate container by rid. It records in temp which record was shown, so clicking either avatar
 * can broadcast this cell to ChatPersonShow listeners.
 */
using Chiji.cache.proxy_model;
using Chiji.Gameplay;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class BubbleCell : UIBase<BubbleCell>
{
	enum EWidget
	{
		MaleImg,
		FeMaleImg,
		Name,
		Content,
		ContentText
	}

	public GameObject MaleImg;
	private GameObject FeMaleImg;
	private Text nameText;
	private RectTransform ContentRect;
	private Text ContentText;
	private RectTransform BubbleRect;
	private LayoutElement element;
	/// <summary>
	/// Record behind the speaker shown. It is null for the local player's own bubble or for an rid
	/// with no record, and then avatar clicks do nothing.
	/// </summary>
	public TemplateForCell temp;

	protected override void SetUIObject()
	{
		MaleImg = inventory.Get((int)EWidget.MaleImg);
		UIEventListener.Get(MaleImg).SetEvent(UIEventType.PointerClick, OpenPersonShow);
		FeMaleImg = inventory.Get((int)EWidget.FeMaleImg);
		UIEventListener.Get(FeMaleImg).SetEvent(UIEventType.PointerClick, OpenPersonShow);
		nameText = inventory.GetComponent<Text>((int)EWidget.Name);
		ContentRect = inventory.GetComponent<RectTransform>((int)EWidget.Content);
		ContentText = inventory.GetComponent<Text>((int)EWidget.ContentText);
		BubbleRect = this.gameObject.GetComponent<RectTransform>();
		element = this.gameObject.AddComponent<LayoutElement>();
		base.SetUIObject();
	}

	private void OpenPersonShow(UIEvent obj)
	{
		if (temp != null)
		{
			EventManager.instance.BroadCast<BubbleCell>(EventID.ChatPersonShow, this);
		}
	}

	/// <summary>
	/// 自己的聊天内容
	/// </summary>
	/// <param name="bubble"></param>
	public void SetBubbleMine(string bubble)
	{
		var playerData = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
		// Gender 0 shows the male avatar; any other value shows the female one.
		MaleImg.SetActive(playerData.gender == 0);
		FeMaleImg.SetActive(playerData.gender != 0);
		nameText.text = playerData.nickname;
		ContentText.text = bubble;
		SetRectHeight();
		temp = null;
	}

	/// <summary>
	/// 好友聊天
	/// </summary>
	public void SetBubbleFriend(int rid, string bubble)
	{
		var dataCon = TemplateForContainer<FriendContainer, Friend>.GetInstance();
		var data = dataCon.GetElementByRid(rid);
		if (data != null)
		{
			MaleImg.SetActive(data.gender == 0);
			FeMaleImg.SetActive(data.gender != 0);
			nameText.text = data.name;
			ContentText.text = bubble;
			SetRectHeight();
		}
		// Assigned even when no record was found, which clears any speaker left over from earlier
		// use of a reused cell.
		temp = data;
	}

	/// <summary>
	/// 组队聊天
	/// </summary>
	public void SetBubbleTeam(int rid, string bubble)
	{
		var dataCon = TemplateForContainer<TeamMateContainer, TeamPlayer>.GetInstance();
		var data = dataCon.GetElementByRid(rid);
		if (data != null)
		{
			// Team records store gender as a bool, and true shows the male avatar.
			MaleImg.SetActive(data.gender);
			FeMaleImg.SetActive(!data.gender);
			nameText.text = data.name;
			ContentText.text = bubble;
			SetRectHeight();
		}
		temp = data;
	}

	/// <summary>
	/// The content box is the text's preferred height plus 22, and the whole bubble adds the name
	/// height plus 35. For a 30-high name and a 60-high message this gives 82 and 125.
	/// </summary>
	private void SetRectHeight()
	{
		ContentRect.sizeDelta = new Vector2(ContentRect.sizeDelta.x, ContentText.preferredHeight + 22);
		BubbleRect.sizeDelta = new Vector2(BubbleRect.sizeDelta.x, nameText.preferredHeight + ContentText.preferredHeight + 35);
	}

	/// <summary>
	/// Hidden cells are excluded from layout, so inactive pooled bubbles take no space in the chat
	/// list.
	/// </summary>
	public override void SetActive(bool isActive)
	{
		element.ignoreLayout = !isActive;
		base.SetActive(isActive);
	}
}
