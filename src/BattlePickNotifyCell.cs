/*
 * Shows a single pickup or item-change message with an animation. Init resolves the text and
 * background rects and sets the cell's display time (TarTime) to the animation clip's length.
 * OnInfoUpdate sets the text and colour, then widens the background to fit the new text. Start
 * plays the animation, and both interrupt and end hide the cell.
 */
using UnityEngine;
using UnityEngine.UI;


public class BattlePickNotifyCell : NotifyCell
{
	enum EWidget
	{
		NotifyText,
		Bg,
	}

	private Animation anim;

	private Text notifyText;
	private RectTransform textTrans;
	private RectTransform bgTrans;
	/// <summary>
	/// The background width from the prefab, used as fixed padding added to the text width.
	/// </summary>
	private float deltaWidth;

	protected override bool Init()
	{
		GameObjectInventory gameObjectInventory = GetComponent<GameObjectInventory>();

		textTrans = gameObjectInventory.GetComponent<RectTransform>((int)EWidget.NotifyText);
		notifyText = gameObjectInventory.GetComponent<Text>((int)EWidget.NotifyText);

		bgTrans = gameObjectInventory.GetComponent<RectTransform>((int)EWidget.Bg);
		anim = GetComponent<Animation>();

		// Display time equals the clip length, so the cell ends as the animation finishes.
		TarTime = anim.clip.length;

		deltaWidth = bgTrans.rect.width;

		return base.Init();
	}

	protected override void OnInfoUpdate()
	{
		BattlePickNotifyInfo tmpInfo = baseInfo as BattlePickNotifyInfo;

		SetActive(true);
		notifyText.text = tmpInfo.notifyStr;
		notifyText.color = tmpInfo.color;

		// Forces the layout to rebuild now, so textTrans.sizeDelta reflects the new string and not
		// the previous one before it is read.
		LayoutRebuilder.ForceRebuildLayoutImmediate(textTrans);
		// Background width is the text width plus the initial background width. For example, text
		// 120 with padding 40 gives 160, and the height is kept.
		bgTrans.sizeDelta = new Vector2(textTrans.sizeDelta.x + deltaWidth, bgTrans.sizeDelta.y);
	}

	protected override void OnStartNotify()
	{
		anim.Play();

		base.OnStartNotify();
	}

	protected override void OnInterruptNotify()
	{
		SetActive(false);
		base.OnInterruptNotify();
	}

	protected override void OnEndNotify()
	{
		SetActive(false);
		base.OnEndNotify();
	}
}
