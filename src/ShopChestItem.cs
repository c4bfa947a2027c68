/*
 * ShopChestItem holds one reward's sprite and count. ShopChestItemCell shows one of them in a grid
 * cell by setting the image and the count text.
 */
using UnityEngine;
using Chiji.Gameplay.UI;
using UnityEngine.UI;
using Chiji.UI;

public class ShopChestItem : TemplateForCell
{
    public Sprite ItemSprite;
    public int num;
}

public class ShopChestItemCell : UICellTemp
{
    private enum EWidget : int
    {
        ItemImg,
        NumText,
    }

    private UIImage img;
    private Text num;
    private ShopChestItem item;

    protected override void SetUIObject()
    {
        img = inventory.GetComponent<UIImage>((int)EWidget.ItemImg);
        num = inventory.GetComponent<Text>((int)EWidget.NumText);

        base.SetUIObject();
    }

    public override void SetCell(object obj)
    {
        item = (ShopChestItem)obj;

        img.sprite = item.ItemSprite;

        // Shop chest drop icons are built with num 0, so their count text stays hidden.
        if (item.num != 0)
        {
            num.gameObject.SetActive(true);
            num.text = item.num.ToString();
        }
        else
        {
            num.gameObject.SetActive(false);
        }

        base.SetCell(obj);
    }
}
