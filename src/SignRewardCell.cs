/*
 * Shows one reward in the sign-in grid: a name, an icon, a count, a finished overlay and a
 * highlight. SignPanel fills it through SetCell, then sets Finish and, for the next reward to
 * claim, SetCanClick. Clicking the cell asks the panel to sign in, but only while it is marked
 * clickable.
 */
using UnityEngine;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine.UI;
using Io.Dranonix.ChijiProtocol.Pb;
using io.dranonix.chiji.fbs;

public class SignRewardCell : UIComponent
{
    private enum EWidget
    {
        Icon = 0,
        NameText,
        CountText,
        FinishRoot,
        SolidIcon,
		Light
    }

    private SignRewardInfo info;

    private GameObject finishRoot;

    private LocalizationText nameText;

    private Text countText;

    private Image iconImage;

    private Image iconImageSolid;

	private GameObject lightObj;

	private bool canClick = false;

    /// <summary>
    /// Write-only. It just shows or hides the finished overlay and has no effect on whether the
    /// cell can be clicked.
    /// </summary>
    public bool Finish
    {
        set
        {
            finishRoot.SetActiveSafely(value);
        }
    }

    protected override bool Init()
    {
        GameObjectInventory cmp = GetComponent<GameObjectInventory>();
        iconImage = cmp.GetComponent<Image>((int)EWidget.Icon);
        nameText = cmp.GetComponent<LocalizationText>((int)EWidget.NameText);
        nameText.Initialize(m_window);
        countText = cmp.GetComponent<Text>((int)EWidget.CountText);
        finishRoot = cmp.Get((int)EWidget.FinishRoot);
        iconImageSolid= cmp.GetComponent<Image>((int)EWidget.SolidIcon);
		lightObj = cmp.Get((int)EWidget.Light);
		UIEventListener.Get (gameObject).SetEvent (UIEventType.PointerClick, OnClick);
        return base.Init();
    }

    public void SetCell(SignRewardInfo info)
    {
        this.info = info;
        nameText.Id = info.nameId;
        // Only one of the two icon images is visible at a time. bSolid chooses which one gets the
        // sprite.
        if (info.bSolid)
        {
            iconImageSolid.sprite = info.iconSprite;
            iconImage.SetActiveSafely(false);
            iconImageSolid.SetActiveSafely(true);

        }
        else
        {
            iconImageSolid.SetActiveSafely(false);
            iconImage.sprite = info.iconSprite;
            iconImage.SetActiveSafely(true);

        }
		// Every refill clears the highlight and clickability. SignPanel has to call SetCanClick
		// afterward for the cell to react to clicks.
		SetCanClick (false);
		countText.text = NumericStringManager.instance.GetNumber (info.count);
    }

	void OnClick(UIEvent obj)
	{
		// Clicks on cells that are not highlighted are ignored. A highlighted cell broadcasts the
		// same SignPanel_Sign event the panel listens to.
		if (canClick) 
		{
			Singleton<EventManager>.instance.BroadCast (EventID.SignPanel_Sign);
		}
	}

	public void SetCanClick(bool flag)
	{
		canClick = flag;
		lightObj.SetActiveSafely (flag);
    }
}
