/*
 * Shows a dialog listing items the player received, one grid cell per item with icon, localized
 * name and count. It fills itself from a goods pack delivered by proxy-model events or from a
 * single id and count, turning each good into a pooled ItemInfo that the grid adapter hands to
 * ItemCell instances. Pooled entries are released whenever the list is rebuilt and when the dialog
 * closes. The confirm button only hides the dialog and broadcasts a closed event.
 */
using Chiji.Gameplay.UI;
using Chiji.Game.Data;
using Chiji.cache.proxy_model;
using Chiji.Network;
using Chiji.Gameplay.Utilities;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using io.dranonix.chiji_protocol;

using io.dranonix.chiji.fbs;
using Io.Dranonix.ChijiProtocol.Pb; 
public class GetItemDialog : UIComponent
{
    /// <summary>
    /// The cast values are used as slot indices into the GameObjectInventory on the dialog's game
    /// object.
    /// </summary>
    private enum EWidget
    {
        Grid,
        ConfirmBtn,
    }

    /// <summary>
    /// Pooled data for one cell, holding an item rid and its count. OnRelease does nothing because
    /// Show overwrites both fields after each Fetch.
    /// </summary>
    private class ItemInfo : AbstractSmartObj
    {
        public int id;
        public int count;

        public override void OnRelease()
        {

        }
    }

    private class ItemCell : UICell
    {
        private enum EWidget
        {
            Icon,
            CountText,
            NameText,
            SolidIcon,
        }

        private Image iconImage;
        private Image iconImageSolid;
        private Text countText;
        private LocalizationText nameText;

        /// <summary>
        /// Widgets are looked up by slot index, and nameText is bound to the owning window before
        /// SetCell assigns its Id.
        /// </summary>
        protected override bool Init()
        {
            var inventory = GetComponent<GameObjectInventory>();
            iconImage = inventory.GetComponent<Image>((int)EWidget.Icon);
            countText = inventory.GetComponent<Text>((int)EWidget.CountText);

            nameText = inventory.GetComponent<LocalizationText>((int)EWidget.NameText);
            nameText.Initialize(m_window);

            iconImageSolid = inventory.GetComponent<Image>((int)EWidget.SolidIcon);

            return base.Init();
        }

        /// <summary>
        /// The item type derived from the rid picks which static table supplies the name and icon.
        /// When the table has no entry for the id, the name and icons keep whatever they held
        /// before.
        /// </summary>
        public override void SetCell(object obj)
        {
            var info = obj as ItemInfo;
            var itemType = ItemUtility.GetTypeByRid(info.id);

            switch (itemType)
            {
                case ItemType.Backpack:
                    {
                        BackpackInfo backpackInfo;
                        if (StaticDataManager.instance.GetBackPackInfoMap().TryGetValue(info.id, out backpackInfo))
                        {
                            nameText.Id = backpackInfo.Title;
                            // Backpack, cash and hat items show the plain icon and hide the solid
                            // one.
                            iconImage.sprite = UISpriteUtility.GetSprite(backpackInfo.Art.Value.Icon);

                            iconImage.SetActiveSafely(true);
                            iconImageSolid.SetActiveSafely(false);
                        }
                    }
                    break;
                case ItemType.Cash:
                    {
                        CashItem cashItem;
                        if (StaticDataManager.instance.GetCashItemMap().TryGetValue(info.id, out cashItem))
                        {
                            nameText.Id = cashItem.Name;
                            iconImage.sprite = UISpriteUtility.GetSprite(cashItem.Icon);

                            iconImage.SetActiveSafely(true);
                            iconImageSolid.SetActiveSafely(false);
                        }
                    }
                    break;
                case ItemType.Hat:
                    {
                        HatInfo hatInfo;
                        if (StaticDataManager.instance.GetHatInfoMap().TryGetValue(info.id, out hatInfo))
                        {
                            nameText.Id = hatInfo.Title;
                            iconImage.sprite = UISpriteUtility.GetSprite(hatInfo.Art.Value.Icon);

                            iconImage.SetActiveSafely(true);
                            iconImageSolid.SetActiveSafely(false);
                        }
                    }
                    break;
                case ItemType.Parachute:
                    {
                        ParachuteInfo parachuteInfo;

                        if (StaticDataManager.instance.parachuteInfoMap.TryGetValue(info.id, out parachuteInfo))
                        {
                            nameText.Id = parachuteInfo.Title;
                            // Parachutes and parachute bases use the solid icon instead, so the
                            // plain icon is hidden.
                            iconImageSolid.sprite = UISpriteUtility.GetSprite(parachuteInfo.Art.Value.Icon);

                            iconImage.SetActiveSafely(false);
                            iconImageSolid.SetActiveSafely(true);
                        }
                    }
                    break;
                case ItemType.ParachuteBase:
                    {
                        ParachuteBaseInfo basechuteInfo;
                        if (StaticDataManager.instance.parachuteBaseInfoMap.TryGetValue(info.id, out basechuteInfo))
                        {
                            nameText.Id = basechuteInfo.Title;
                            iconImageSolid.sprite = UISpriteUtility.GetSprite(basechuteInfo.Art.Value.Icon);

                            iconImage.SetActiveSafely(false);
                            iconImageSolid.SetActiveSafely(true);
                        }
                    }
                    break;
                default:
                    // Unknown types clear the name id and sprite but leave both icons' active
                    // states as they were.
                    nameText.Id = 0;
                    iconImage.sprite = null;
                    break;
            }

            // The count is formatted for every type, including unknown ones.
            countText.text = NumericStringManager.instance.GetNumber(info.count);
        }
    }

    private const string windowPath = "Exporter/UI/Common/Prefabs/GetItemDialog";
    private UIGridAdapter gridAdapter;
    private List<ItemInfo> infoList = new List<ItemInfo>();

    public static GetItemDialog CreateWindow()
    {
        // The prefab at windowPath is loaded, this component is added to it, and the dialog is
        // bound to the new window.
        var window = UIWindowManager.instance.CreateWindow(windowPath, true);
        var dialog = window.gameObject.AddComponent<GetItemDialog>();
        dialog.Initialize(window);

        return dialog;
    }
    
    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        gridAdapter = inventory.GetComponent<UIGridAdapter>((int)EWidget.Grid);
        // The adapter builds one ItemCell for each entry passed to Refresh.
        gridAdapter.Initialize(m_window, typeof(ItemCell), 0);

        var confirmBtn = inventory.Get((int)EWidget.ConfirmBtn);
        UIEventListener.Get(confirmBtn).SetEvent(UIEventType.PointerClick, OnReturnBtnClicked);

        // The dialog starts hidden until Show receives at least one good.
        SetActive(false);

        return base.Init();
    }

    protected override void RegisterListener()
    {
        base.RegisterListener();

        // Both of these events carry a GoodsExchangePackDTO in attachData, which OnGetItemUpdated
        // casts.
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20020].BubbleEventHandler += OnGetItemUpdated;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20030].BubbleEventHandler += OnGetItemUpdated;

        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[33004].BubbleEventHandler += OnAdvResultUpdate;
    }

    protected override void RemoveListener()
    {
        base.RemoveListener();

        // The same three handlers are detached, so registering again does not deliver each event
        // twice.
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20020].BubbleEventHandler -= OnGetItemUpdated;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20030].BubbleEventHandler -= OnGetItemUpdated;

        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[33004].BubbleEventHandler -= OnAdvResultUpdate;
    }

    private void OnAdvResultUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        // This event carries no pack. The goods are read from the adv proxy model's
        // advResultTrigger.
        Show(ProxyModelManager.instance.chijiProxyModelHandler().AdvPM().advResultTrigger);
    }

    private void OnGetItemUpdated(ProxyModelUpdateEvent bubbleevent)
    {
        // A null attachData reaches Show as null and only clears the list. Any other type makes
        // the cast throw.
        Show((GoodsExchangePackDTO)bubbleevent.attachData);
    }

    private void OnReturnBtnClicked(UIEvent e)
    {
        // The dialog is hidden, not closed, so its pooled entries stay held until the next Show or
        // Close.
        SetActive(false);
        
        EventManager.instance.BroadCast(EventID.GetItemDialog_Closed);
    }

    /// <summary>
    /// Previous entries are released first. A null pack or an empty goods list leaves the grid
    /// unrefreshed and does not change visibility. For example, a pack with 3 goods fetches 3
    /// ItemInfo objects and refreshes the grid once.
    /// </summary>
    public void Show(GoodsExchangePackDTO packDto)
    {
        ClearInfoList();

        if (packDto != null)
        {
            int cellscount = packDto.Goods.Count;
            if (cellscount > 0)
            {
                SetActive(true);

                for (int i = 0; i < cellscount; ++i)
                {
                    // Each entry comes from the shared pool and is returned to it in
                    // ClearInfoList.
                    ItemInfo info = SmartReferencePool.instance.Fetch<ItemInfo>();
                    GoodsExchangeDTO dto = packDto.Goods[i];
                    info.id = dto.Rid;
                    info.count = dto.Count;
                    infoList.Add(info);
                }
                gridAdapter.Refresh(infoList);
            }
        }
    }

    /// <summary>
    /// A count of 0 or less only clears the list, without showing the dialog or refreshing the
    /// grid.
    /// </summary>
    public void Show(int id, int count)
    {
        ClearInfoList();

        if (count > 0)
        {
            SetActive(true);

            ItemInfo info = SmartReferencePool.instance.Fetch<ItemInfo>();
            info.id = id;
            info.count = count;
            infoList.Add(info);
            gridAdapter.Refresh(infoList);
        }
    }

    private void ClearInfoList()
    {
        for (int i = 0; i < infoList.Count; ++i)
        {
            // Every entry goes back to the pool before the list is emptied, so no pooled object is
            // dropped unreleased.
            infoList[i].Release(); 
        }
        infoList.Clear();
    }

    public override void Close()
    {

        // Entries are released before the base close tears the window down.
        ClearInfoList();
        base.Close(); 
    }
}
