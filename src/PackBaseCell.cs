/*
 * A pack panel list cell that shows an item's icon and name and keeps its highlight in step with a
 * single selected cell. Clicking a cell with a positive rid broadcasts PackPanel_Item_Selected
 * with the cell itself. Every listening cell then turns its highlight on only if it is the cell
 * that was sent. When SetCell or OnRecycle changes what a highlighted cell holds, the cell either
 * broadcasts a selection clear or re-broadcasts its selection, so that listeners pick up the new
 * item.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PackBaseCell : UICell
{
    public enum EWidget
    {
        Icon,
        Name,
        Highlight,
        End,
    }

    public PackBaseCellInfo info;
    protected Text nameText;
    protected Image iconImage;
    protected GameObject highlight;

    public Sprite Sprite { get { return iconImage.sprite; } }

    protected override bool Init()
    {
        GameObjectInventory inv = GetComponent<GameObjectInventory>();
        nameText = inv.GetComponent<Text>((int)EWidget.Name, false);
        iconImage = inv.GetComponent<Image>((int)EWidget.Icon, false);
        highlight = inv.Get((int)EWidget.Highlight);
        UIEventListener.Get(gameObject).SetEvent(UIEventType.PointerClick, OnItemClicked);
        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<PackBaseCell>(EventID.PackPanel_Item_Selected, OnItemSelected);
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<PackBaseCell>(EventID.PackPanel_Item_Selected, OnItemSelected);
    }

    private void OnItemClicked(UIEvent e)
    {
        // Empty cells, with rid 0 or below, cannot be selected.
        if (null != info && info.rid > 0)
        {
            EventManager.instance.BroadCast(EventID.PackPanel_Item_Selected, this);
        }
    }

    //选中某条记录
    private void OnItemSelected(PackBaseCell cell)
    {
        Highlight(cell == this);
    }

    //黄色提示光圈
    public void Highlight(bool flag)
    {
        highlight.SetActiveSafely(flag);
    }

    //包含设置图片名称等
    public override void SetCell(object obj)
    {
        // These checks must run before info is replaced, because they compare the incoming rid
        // with the current one.
        bool notify = false;
        if (highlight.activeSelf)
        {
            int objRid = ((PackBaseCellInfo)obj).rid;
            if (objRid <= 0)
            {
                //之前有提示，现在没了，通知框体去掉提示
                EventManager.instance.BroadCast(EventID.PackPanel_Item_SelectClear);
            }
            else if (objRid != info.rid)
            {
                //切换item，提示仍然存在，但是item变了，需要重新通知框体获取
                notify = true;
            }

        }
        info = (PackBaseCellInfo)obj;
        if (info.rid > 0)
        {
            nameText.SetTextSafely(info.name);
            iconImage.enabled = true;
        }
        else
        {
            iconImage.enabled = false;
            nameText.SetTextSafely(string.Empty);
        }
        // notify stays false when the same rid is set again, so refreshing the same item keeps the
        // highlight without a new broadcast.
        if (notify)
        {
            StartCoroutine(StartNotify());
        }
    }

    IEnumerator StartNotify()
    {
        // Delays the re-broadcast of the selection until the end of the frame, after the new info
        // has been applied.
        yield return new WaitForEndOfFrame();
        EventManager.instance.BroadCast(EventID.PackPanel_Item_Selected, this);
    }

    public override void OnRecycle()
    {
        // Recycling a highlighted cell clears the selection for listeners such as the bottom
        // panel.
        if (highlight.activeSelf)
        {
            Highlight(false);
            EventManager.instance.BroadCast(EventID.PackPanel_Item_SelectClear);
        }
        info = null;
    }
}
