/*
 * Renders one chest entry in the shop list and reports clicks. SetCell fills in the icon, price,
 * description and selection mark from a ShopChest. A ChestFrameSelected event makes every cell
 * recheck whether it is the selected one. A click stores the chest as selected and raises
 * ChestBuyGoldChestPop, which GoldChestBuyPop handles by opening its dialog for that selection.
 */
using Chiji.UI;
using UnityEngine;

public class ShopChestCell : UICellTemp
{
    private GameObject selectedImg;
    private UIImage ItemImg;
    private GameObject sileverCoin;
    private LocalizationText PriceText;
    private LocalizationText descText;
    private ShopChest shopChest;
    private GameObject redPoint;
    protected override void SetUIObject()
    {
        selectedImg = inventory.Get((int)EWidget.SelectedImg);
        ItemImg = inventory.GetComponent<UIImage>((int)EWidget.ItemImg, false);
        sileverCoin = inventory.Get((int)EWidget.SileverCoinImg);
        PriceText = inventory.GetComponent<LocalizationText>((int)EWidget.PriceText, false);
        PriceText.Initialize(m_window);
        descText = inventory.GetComponent<LocalizationText>((int)EWidget.DescripText, false);
        descText.Initialize(m_window);
        redPoint = inventory.Get((int)EWidget.RedPoint);
        base.SetUIObject();
    }

    protected override void RegisterListener()
    {
        Chiji.Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.ChestFrameSelected, SetSelectedImg);
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        Chiji.Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.ChestFrameSelected, SetSelectedImg);
        base.RemoveListener();
    }
    private void SetSelectedImg()
    {
        // Compares against the shop container's current selection, so it depends on shopChest
        // having been set by SetCell.
        selectedImg.SetActive(ShopChestContainer.GetInstance().IsSelectedElement(shopChest));
    }

    public override void SetCell(object obj)
    {
        shopChest = (ShopChest)obj;
        SetSelectedImg();
        ItemImg.sprite = shopChest.imgSprite;
        sileverCoin.SetActive(shopChest.isSilverCoin);
        // A price of zero shows the fixed text id 18186 and the red dot; any other price shows the
        // number and hides the dot.
        if (shopChest.coinNum != 0)
        {
            PriceText.SetString(shopChest.coinNum.ToString());
            redPoint.SetActive(false);
        } 
        else
        {
            PriceText.Id = 18186;
            redPoint.SetActive(true);
        }
        descText.Id = shopChest.title;

        base.SetCell(obj);
    }

    protected override void OnCellClicked(Chiji.Gameplay.UI.UIEvent e)
    {
        // Selection must be stored before the broadcast, because the dialog's handler reads the
        // selected element from the container.
        ShopChestContainer.GetInstance().SetSelectedElement(shopChest);
        Chiji.Gameplay.Utilities.EventManager.instance.BroadCast(EventID.ChestBuyGoldChestPop);
        base.OnCellClicked(e);
        // Only rids 51001 to 51004 log an analytics event.
        switch (shopChest.GetRid())
        {
            case 51001:
                Umeng.Analytics.Event("ClickPack");
                break;
            case 51002:
                Umeng.Analytics.Event("ClickHat");
                break;
            case 51003:
                Umeng.Analytics.Event("ClickSupply1");
                break;
            case 51004:
                Umeng.Analytics.Event("ClickSupply2");
                break;
            default:
                break;
        }
    }

    enum EWidget
    {
        SelectedImg=0,
        ItemImg=1,
        SileverCoinImg=2,
        PriceText=3,
        DescripText=4,
        RedPoint=5
    }
}
