/*
 * Shows one quick-supply entry as a cell with an icon and a count. A click broadcasts the cell
 * itself under an event id that defaults to QuickSupply_Selected and can be changed with
 * SetEventId. StartHint and StopHint pulse the background and then return it to a fixed colour.
 */
using Chiji.Game.Data;
using Chiji.Game.Weapon;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using DG.Tweening;
using UnityEngine.UI;

public class QuickSupplyItemCell : UICell
{
    enum EWidget
    {
        IconImage,
        CountText,
    }

    public QuickSupplyItemInfo info;

    Image bgImage;
    Image iconImage;
    Text countText;

    Tweener cachedTweener;

    /// <summary>
    /// SetEventId can change this so listeners for another event receive the click.
    /// </summary>
    EventID eventId = EventID.QuickSupply_Selected;


    protected override bool Init()
    {
        GameObjectInventory inv = GetComponent<GameObjectInventory>();
        iconImage = inv.GetComponent<Image>((int)EWidget.IconImage);
        countText = inv.GetComponent<Text>((int)EWidget.CountText);
        bgImage = GetComponent<Image>();
        return base.Init();
    }

    public override void SetCell(object obj)
    {
        this.info = (QuickSupplyItemInfo)obj;
        iconImage.sprite = info.sprite;
        countText.text = NumericStringManager.instance.GetNumber(info.count);
        UIEventListener.Get(this.gameObject).SetEvent(UIEventType.PointerClick, OnClicked);
        base.SetCell(obj);
    }


    /// <summary>
    /// Creates the tween only once, fading the background to translucent red over 1.5 seconds and
    /// back, looping without end. Later calls restart it only if it is not playing.
    /// </summary>
    public void StartHint()
    {
        if(cachedTweener == null)
        {
            cachedTweener = bgImage.DOColor(new UnityEngine.Color(1, 0, 0, 0.5f), 1.5f).SetLoops(-1, LoopType.Yoyo);
        }
        else if (!cachedTweener.IsPlaying())
        {
            cachedTweener.Restart(true, -1);
        }
    }

    /// <summary>
    /// Pausing leaves the colour wherever the tween stopped, so it is forced back to translucent
    /// black.
    /// </summary>
    public void StopHint()
    {
        if (cachedTweener != null)
        {
            cachedTweener.Pause();
        }
        bgImage.color = new UnityEngine.Color(0f, 0f, 0f, 0.5f);
    }

    void OnClicked(UIEvent e)
    {
        // Broadcasts the cell itself, so listeners can read its info.
        EventManager.instance.BroadCast<QuickSupplyItemCell>(eventId, this);
    }

    public void SetEventId(EventID id)
    {
        eventId = id;
    }
}
