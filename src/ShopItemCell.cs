/*
 * Shows one shop item in a grid cell and keeps it in step with shop-wide broadcasts. SetCell binds
 * a ShopItemInfo to the icon, count, new, lock and equipped markers and the price display. A click
 * broadcasts the cell's own info as the selection, and every cell, this one included, then updates
 * its highlight. The equip and owned handlers write back into the shared ShopItemInfo objects, so
 * the flags hold for any later rebind.
 */
using Chiji;
using Chiji.Gameplay.Utilities;
using Chiji.UI;
using UnityEngine;
using UnityEngine.UI;

public class ShopItemCell : Chiji.Gameplay.UI.UICell
{
    enum EWidget
    {
        IconImage,
        IconImageAlpha,
        CountText,
        EquipObj,
        CountRoot,
        Highlight,
        NewObj,
        LockObj,
        HatImg,
        MoneyRect,
    }

    /// <summary>
    /// Set by SetCell. The event handlers compare it by reference, not by value.
    /// </summary>
    public ShopItemInfo info;

    Image iconImage;
    Image iconImageAlpha;
    UIImage hatImg;
    GameObject countRoot;
    Text countText;
    GameObject highlight;
    GameObject equipObj;
    GameObject newObj;
    GameObject lockObj;

    ShopMoneyContain contain;
    /// <summary>
    /// Write-only; it just toggles the highlight object.
    /// </summary>
    public bool Highlight
    {
        set
        {
            highlight.SetActive(value);
        }
    }

    protected override bool Init()
    {
        var inventory = GetComponent<GameObjectInventory>();
        iconImage = inventory.GetComponent<Image>((int)EWidget.IconImage);
        iconImageAlpha = inventory.GetComponent<Image>((int)EWidget.IconImageAlpha);
        hatImg = inventory.GetComponent<UIImage>((int)EWidget.HatImg);
        equipObj = inventory.Get((int)EWidget.EquipObj);
        newObj = inventory.Get((int)EWidget.NewObj);
        lockObj = inventory.Get((int)EWidget.LockObj);
        countRoot = inventory.Get((int)EWidget.CountRoot);
        countText = inventory.GetComponent<Text>((int)EWidget.CountText);
        highlight = inventory.Get((int)EWidget.Highlight);
        Chiji.Gameplay.UI.UIEventListener.Get(gameObject).SetEvent(Chiji.Gameplay.UI.UIEventType.PointerClick, OnClicked);
        Highlight = false;
        // The price display is added at runtime onto the MoneyRect slot and needs its own
        // Initialize.
        contain = inventory.AddComponent<ShopMoneyContain>((int)EWidget.MoneyRect);
        contain.Initialize(m_window);
        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<ShopItemInfo>(EventID.ShopPanel_Item_Selected, OnItemSelected);
        EventManager.instance.RegisterListener<ShopItemInfo>(EventID.ShopPanel_Item_Equiped, OnItemEquiped);
        EventManager.instance.RegisterListener<ShopItemInfo>(EventID.ShopPanel_Item_Owned, OnItemOwned);
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<ShopItemInfo>(EventID.ShopPanel_Item_Selected, OnItemSelected);
        EventManager.instance.RemoveListener<ShopItemInfo>(EventID.ShopPanel_Item_Equiped, OnItemEquiped);
        EventManager.instance.RemoveListener<ShopItemInfo>(EventID.ShopPanel_Item_Owned, OnItemOwned);
    }

    void OnItemSelected(ShopItemInfo info)
    {
        // Compared by reference, so a null broadcast clears the highlight on every cell.
        Highlight = info == this.info;
    }

    /// <summary>
    /// Only cells of the equipped item's type react. The matching cell sets its flag true and the
    /// others false, so equipping one hat clears the other hats but leaves backpacks alone.
    /// </summary>
    void OnItemEquiped(ShopItemInfo info)
    {
        if (info != null && info.type == this.info.type)
        {
            this.info.isEquiped = (info == this.info);
            equipObj.SetActive(this.info.isEquiped);
        }
    }

    /// <summary>
    /// Marks the item owned and hides both the lock and the price.
    /// </summary>
    void OnItemOwned(ShopItemInfo info)
    {
        if (info != null && info == this.info)
        {
            info.isOwned = true;
            lockObj.SetActive(false);
            contain.SetActive(false);
        }
    }

    void OnClicked(Chiji.Gameplay.UI.UIEvent e)
    {
        EventManager.instance.BroadCast<ShopItemInfo>(EventID.ShopPanel_Item_Selected, info);
    }

    public override void SetCell(object obj)
    {
        info = (ShopItemInfo)obj;
        iconImage.sprite = info.sprite;
        iconImageAlpha.sprite = info.sprite;
        hatImg.sprite = info.sprite;
        // The count badge shows only for counts above 1, though its text is set either way.
        countRoot.SetActiveSafely(info.count > 1);
        countText.text = NumericStringManager.instance.GetNumber(info.count);
        newObj.SetActive(info.isNew);
        lockObj.SetActive(!info.isOwned);
        equipObj.SetActive(info.isEquiped);
        contain.SetActive(!info.isOwned);
        // The price is filled in only for items not yet owned.
        if (!info.isOwned)
        {
            contain.SetMoney(info);
        }

        // Parachute types use the plain icon and hat-style types use hatImg. The alpha icon is
        // hidden in both branches, and any other type keeps the visibility left by the previous
        // binding.
        switch ((EShopItemType)info.type)
        {
            case EShopItemType.ParachuteBackground:
            case EShopItemType.ParachutePattern:
                iconImage.SetActiveSafely(true);
                iconImageAlpha.SetActiveSafely(false);
                hatImg.SetActiveSafely(false);
                
                break;
            case EShopItemType.Hat:
            case EShopItemType.BackPack:
            case EShopItemType.Skill:
            case EShopItemType.SkillPassive:
            case EShopItemType.Agent:
                hatImg.SetActiveSafely(true);
                iconImage.SetActiveSafely(false);
                iconImageAlpha.SetActiveSafely(false);
                
                break;
        }
    }
}
