/*
 * Shows up to two price slots, each a currency icon plus an amount, and a localized no-money text
 * for a shop item. SetUIObject binds the widgets from the inventory by EWidget index, so it must
 * run before SetMoney fills them from ShopItemInfo.cashDtoList.
 */
using Chiji.UI;
using Io.Dranonix.ChijiProtocol.Pb;
using UnityEngine;
using UnityEngine.UI;

public class ShopMoneyContain : UIBase<ShopMoneyContain>
{
    private GameObject money1Contain;
    private GameObject money2Contain;

    private UIImage money1Sprite;
    private UIImage money2Sprite;

    private Text money1Text;
    private Text money2Text;

    private LocalizationText NomeyText;
    protected override void SetUIObject()
    {
        money1Contain = inventory.Get((int)EWidget.Money1Contain);
        money2Contain = inventory.Get((int)EWidget.Money2Contain);
        money1Sprite = inventory.GetComponent<UIImage>((int)EWidget.Money1Sprite);
        money2Sprite = inventory.GetComponent<UIImage>((int)EWidget.Money2Sprite);
        money1Text = inventory.GetComponent<Text>((int)EWidget.Money1Text);
        money2Text = inventory.GetComponent<Text>((int)EWidget.Money2Text);
        NomeyText = inventory.GetComponent<LocalizationText>((int)EWidget.NoMoneyText);
        // The text is tied to the window before SetMoney later sets its Id.
        NomeyText.Initialize(m_window);
        base.SetUIObject();
    }
    /// <summary>
    /// The first price always fills slot one. With one price, slot one shows only if its count is
    /// above 0 and slot two hides; with two, both show. Other lengths leave visibility as it was.
    /// </summary>
    public void SetMoney(ShopItemInfo info)
    {
        CashDTO cashDto = info.cashDtoList[0];
        money1Sprite.sprite = UISpriteUtility.GetItemSprite(cashDto.CashType);
        money1Text.text = cashDto.Count.ToString();
        NomeyText.Id = info.reasonID;
        if (info.cashDtoList.Count == 1)
        {
            money1Contain.SetActive(cashDto.Count > 0);
            money2Contain.SetActive(false);
        }
        if (info.cashDtoList.Count == 2)
        {
            money1Contain.SetActive(true);
            money2Contain.SetActive(true);
            CashDTO cashDto1 = info.cashDtoList[1];
            money2Sprite.sprite = UISpriteUtility.GetItemSprite(cashDto1.CashType);
            money2Text.text = cashDto1.Count.ToString();
        }
    }
    /// <summary>
    /// Reordering these members changes the indices passed to inventory.Get.
    /// </summary>
    enum EWidget
    {
        Money1Contain,
        Money2Contain,
        Money1Sprite,
        Money1Text,
        Money2Sprite,
        Money2Text,
        NoMoneyText,
    }
}
