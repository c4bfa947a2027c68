/*
 * Builds and drives the lobby shop window. It turns the server's shop list and the player's
 * proxy-model state into pooled ShopItemInfo entries, groups them by item type for two grid
 * adapters, and tracks one selected and one equipped entry per type. Proxy-model bubble events
 * bring data in: an MD5 update asks for shop data when the hash changed, a data update rebuilds
 * every entry through UpdateItemList, and owned or equipped updates patch flags on the existing
 * entries. Widgets report type, sub-type, item and cash-type choices through EventManager
 * broadcasts, and these feed the purchase prompts and the preview. Showing happens in two phases
 * (SetActive requests data, RealActive actually shows the window), and leaving through the return
 * button sends equip requests.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Google.Protobuf.Collections;
using Google.Protobuf;
using Io.Dranonix.ChijiProtocol.Pb;
using io.dranonix.chiji.fbs;

using Chiji.Gameplay.Utilities;
using Chiji.Game.Data;
using Chiji.Gameplay.UI;
using Chiji.Network;
using Chiji.cache.proxy_model;
using Chiji.i18n;

public class ShopPanel : UIComponent
{
    /// <summary>
    /// Each member's integer value is the index that Init passes to the GameObjectInventory
    /// lookups. Reordering the members therefore changes which child widget each one resolves to.
    /// </summary>
    enum EWidget
    {
        ReturnBtn,
        ItemGrid,
        TypeList,
        SubTypeList,
        DescWidget,
        PriceRoot,
        CurCountText,
        MaxCountText,
        BuyPanel,
        GridView,
        DescripCont,
        AgentGrid
    }

    /// <summary>
    /// Currency ids that BuyUseCash compares against CashDTO.CashType. The hat and backpack values
    /// are also sent as the currency of SendBuy. Gold and silver purchases instead send Cash1RId
    /// and Cash2RId from GameConfig.
    /// </summary>
    enum CashType
    {
        gold = 36001,
        siliver= 36002,
        hat = 36003,
        backpack = 36004
    }

    /// <summary>
    /// CreateWindow and HasWindow both identify the window by this prefab path.
    /// </summary>
    const string windowPath = "Exporter/UI/Lobby/Prefabs/ShopPanel";

    /// <summary>
    /// Every built entry, keyed by shop rid. Each AddInfo overload checks this map first, so a rid
    /// gets at most one entry. Its Count is shown as the maximum count text.
    /// </summary>
    Dictionary<int, ShopItemInfo> infoMap = new Dictionary<int, ShopItemInfo>();
    /// <summary>
    /// Keyed by ShopItemInfo.type. ClearInfoList empties these lists but keeps their keys, so a
    /// type once seen keeps an empty list.
    /// </summary>
    Dictionary<int, List<ShopItemInfo>> infoListMap = new Dictionary<int, List<ShopItemInfo>>();//ShopItem跟ShopAgent放在一起 用于显示列表
    /// <summary>
    /// Last selected entry per type. OnItemSelected and AddEquipedInfo write it. GetSelectedRid
    /// reads it for the preview, and InfoView and OnItemSubTypeSelected read it to restore a
    /// selection.
    /// </summary>
    Dictionary<int, ShopItemInfo> selectedInfoMap = new Dictionary<int, ShopItemInfo>();
    /// <summary>
    /// Entry per type that SendEquip reports on leaving. Selecting an owned item writes here, so a
    /// selection alone counts as equipping it locally.
    /// </summary>
    Dictionary<int, ShopItemInfo> equipedInfoMap = new Dictionary<int, ShopItemInfo>();
    /// <summary>
    /// Owned entries keyed by info.id. UpdateOwnedItem clears and rebuilds it on every call, and
    /// its Count is shown as the current count text.
    /// </summary>
    Dictionary<int, ShopItemInfo> ownedMap = new Dictionary<int, ShopItemInfo>();

    ShopTypeListWidget typeListWidget;
    ShopSubTypeListWidget subTypeListWidget;
    UIGridAdapter gridAdapter;
    UIGridAdapter agentGridAdapter;

    ShopDescWidget descWidget;

    /// <summary>
    /// Both fields hold EShopItemType values cast to int, not list positions. UpdateItemList
    /// replays them after each rebuild.
    /// </summary>
    int selectedSubTypeIndex;
    int selectedTypeIndex;
    /// <summary>
    /// The entry that purchases act on. BuyUseCash and OnBuyBtnClicked do nothing while it is null.
    /// </summary>
    ShopItemInfo selectedInfo;

    /// <summary>
    /// ByteString compares by content. Starting at null means the first UpdateMd5 requests data
    /// unless the server hash is also null.
    /// </summary>
    ByteString cachedMd5;

    /// <summary>
    /// Creates the window from the prefab path, points it at the shared UI camera, attaches a
    /// ShopPanel, and hands the window to Initialize.
    /// </summary>
    public static ShopPanel CreateWindow()
    {
        UIWindow window = UIWindowManager.instance.CreateWindow(windowPath);
        window.SetCamera(UIWindowManager.instance.m_uiBaseCamera);
        ShopPanel result = window.gameObject.AddComponent<ShopPanel>();
        result.Initialize(window);
        return result;
    }

    /// <summary>
    /// Only queries the window manager; it never creates a window.
    /// </summary>
    public static bool HasWindow()
    {
        return UIWindowManager.instance.GetWindow(windowPath) != null;
    }

    ShopPriceWidget priceWidget;
    Text curCountText;
    Text maxCountText;

    /// <summary>
    /// gridView's size and anchored position are captured in Init as the layout used with the
    /// sub-type list visible. InfoView adds deltaHeight, the sub-type list's size, when that list
    /// is hidden.
    /// </summary>
    RectTransform gridView;
    RectTransform descripObj;
    Vector2 defaultHeight;
    Vector2 defaultAnchor;
    Vector2 deltaHeight;
    Text descripeMessage;
    /// <summary>
    /// Order matters here. Both grid adapters get the ShopItemCell type before any Refresh, and
    /// every widget and text field is looked up before UpdateMd5 and UpdateOwnedItem run, because
    /// those reach UpdatePanel. UpdateMd5 may call RealActive(true), but the final SetActive(false)
    /// goes through RealActive(false), so the panel always ends Init hidden.
    /// </summary>
    protected override bool Init()
    {
        var inventory = GetComponent<GameObjectInventory>();

        gridAdapter = inventory.GetComponent<UIGridAdapter>((int)EWidget.ItemGrid, false);
        gridAdapter.Initialize(m_window, typeof(ShopItemCell));
        agentGridAdapter = inventory.GetComponent<UIGridAdapter>((int)EWidget.AgentGrid, false);
        agentGridAdapter.Initialize(m_window, typeof(ShopItemCell));

        typeListWidget = inventory.AddComponent<ShopTypeListWidget>((int)EWidget.TypeList);
        subTypeListWidget = inventory.AddComponent<ShopSubTypeListWidget>((int)EWidget.SubTypeList);

        // The description widget is a separate window. RealActive shows and hides it together with
        // this panel.
        descWidget = ShopDescWidget.CreateWindow();

        // The sub-type list's size is read once here. InfoView uses its y value to grow the grid
        // over the space the list leaves when hidden.
        deltaHeight = subTypeListWidget.GetComponent<RectTransform>().sizeDelta;
        priceWidget = inventory.AddComponent<ShopPriceWidget>((int)EWidget.PriceRoot);
        priceWidget.Initialize(m_window);
        var returnBtn = inventory.Get((int)EWidget.ReturnBtn);
        UIEventListener.Get(returnBtn).SetEvent(UIEventType.PointerClick, OnReturnBtnClicked);

        curCountText = inventory.GetComponent<Text>((int)EWidget.CurCountText, false);
        maxCountText = inventory.GetComponent<Text>((int)EWidget.MaxCountText, false);
        var buyPanel = inventory.AddComponent<ShopBuyPanel>((int)EWidget.BuyPanel);
        buyPanel.Initialize(m_window);
        
        gridView = inventory.GetComponent<RectTransform>((int)EWidget.GridView,false);
        defaultHeight = gridView.sizeDelta;
        defaultAnchor = gridView.anchoredPosition;
        
        descripObj = inventory.GetComponent<RectTransform>((int)EWidget.DescripCont, false);
        descripeMessage=descripObj.GetComponentInChildren<Text>();

        UpdateMd5();
        UpdateOwnedItem(true);
        SetActive(false);
        return base.Init();
    }

    /// <summary>
    /// Initializes the two list widgets that Init attached but left uninitialized.
    /// </summary>
    protected override void OnEndOfInit()
    {
        typeListWidget.Initialize(m_window);
        subTypeListWidget.Initialize(m_window);
    }

    /// <summary>
    /// Each subscription here must have a matching removal in RemoveListener, or handlers keep
    /// firing after the panel is gone. The numeric keys select proxy-model events by id: the first
    /// group refreshes equipped state and the second refreshes owned state.
    /// </summary>
    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener(EventID.ShopPanel_Opened, OnPanelOpened);
        EventManager.instance.RegisterListener<ShopItemInfo>(EventID.ShopPanel_Item_Selected, OnItemSelected);
        EventManager.instance.RegisterListener<int>(EventID.ShopPanel_SubType_Selected, OnItemSubTypeSelected);
        EventManager.instance.RegisterListener<int>(EventID.ShopPanel_Type_Selected, OnShopTypeSelected);

        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20042].BubbleEventHandler += OnEquipedUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20007].BubbleEventHandler += OnEquipedUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20008].BubbleEventHandler += OnEquipedUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20034].BubbleEventHandler += OnEquipedUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20035].BubbleEventHandler += OnEquipedUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20032].BubbleEventHandler += OnEquipedUpdate;

        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20044].BubbleEventHandler += OnOwnedUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20043].BubbleEventHandler += OnOwnedUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20010].BubbleEventHandler += OnOwnedUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20009].BubbleEventHandler += OnOwnedUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20033].BubbleEventHandler += OnOwnedUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20031].BubbleEventHandler += OnOwnedUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20037].BubbleEventHandler += OnOwnedUpdate;

        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[EventId.SHOPPM_GET_DATA_SERVER].BubbleEventHandler += OnShopDataUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[EventId.SHOPPM_MD5_SERVER].BubbleEventHandler += OnShopDataMD5Update;

        EventManager.instance.RegisterListener<CashDTO>(EventID.ShopPanel_CashType_Selected, BuyUseCash);
    }

    protected override void RemoveListener()
    {
		EventManager.instance.RemoveListener(EventID.ShopPanel_Opened, OnPanelOpened);
		EventManager.instance.RemoveListener<ShopItemInfo>(EventID.ShopPanel_Item_Selected, OnItemSelected);
		EventManager.instance.RemoveListener<int>(EventID.ShopPanel_SubType_Selected, OnItemSubTypeSelected);
		EventManager.instance.RemoveListener<int>(EventID.ShopPanel_Type_Selected, OnShopTypeSelected);

		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20042].BubbleEventHandler -= OnEquipedUpdate;
		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20007].BubbleEventHandler -= OnEquipedUpdate;
		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20008].BubbleEventHandler -= OnEquipedUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20034].BubbleEventHandler -= OnEquipedUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20035].BubbleEventHandler -= OnEquipedUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20032].BubbleEventHandler -= OnEquipedUpdate;

        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20044].BubbleEventHandler -= OnOwnedUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20043].BubbleEventHandler -= OnOwnedUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20010].BubbleEventHandler -= OnOwnedUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20009].BubbleEventHandler -= OnOwnedUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20033].BubbleEventHandler -= OnOwnedUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20031].BubbleEventHandler -= OnOwnedUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20037].BubbleEventHandler -= OnOwnedUpdate;

        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[EventId.SHOPPM_GET_DATA_SERVER].BubbleEventHandler -= OnShopDataUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[EventId.SHOPPM_MD5_SERVER].BubbleEventHandler -= OnShopDataMD5Update;

        EventManager.instance.RemoveListener<CashDTO>(EventID.ShopPanel_CashType_Selected, BuyUseCash);
    }

    /// <summary>
    /// The first switch broadcasts an open event for parachute, hat and backpack types only. The
    /// second switch sets the layout. Parachute types show the sub-type list and restore the
    /// default grid size. Hat, backpack and skill types fill the item grid, and agents fill the
    /// agent grid. For any other value the type is stored but nothing else changes.
    /// </summary>
    void OnShopTypeSelected(int type)
    {
        selectedTypeIndex = type;
        switch ((EShopItemType)type)
        {
            case EShopItemType.ParachuteBackground:
            case EShopItemType.ParachutePattern:
                EventManager.instance.BroadCast(EventID.EVT_OPEN_PARACHUTE_SHOP);
                break;
            case EShopItemType.Hat:
                EventManager.instance.BroadCast(EventID.EVT_OPEN_HAT_SHOP);
                break;
            case EShopItemType.BackPack:
                EventManager.instance.BroadCast(EventID.EVT_OPEN_BAG_SHOP);
                break;
        }
        switch ((EShopItemType)type)
        {
            //降落伞
            case EShopItemType.ParachuteBackground:
            case EShopItemType.ParachutePattern:
                gridAdapter.SetActive(true);
                agentGridAdapter.SetActive(false);
                subTypeListWidget.SetActive(true);
                // The parachute list is chosen by the remembered sub-type, not by the type just
                // passed. For example, picking ParachutePattern while selectedSubTypeIndex holds
                // ParachuteBackground shows the background list.
                OnItemSubTypeSelected(selectedSubTypeIndex);
                descripObj.gameObject.SetActive(false);
                gridView.sizeDelta = defaultHeight;
                gridView.anchoredPosition = defaultAnchor;
                break;
            //头饰背包 技能
            case EShopItemType.Hat:
            case EShopItemType.BackPack:
            case EShopItemType.Skill:
            case EShopItemType.SkillPassive:
                gridAdapter.SetActive(true);
                agentGridAdapter.SetActive(false);
                subTypeListWidget.SetActive(false);
                // If no entry of this type exists yet, the grid is not refreshed and keeps what it
                // last showed.
                if (infoListMap.ContainsKey(type))
                {
                    infoListMap[type].Sort(OnItemListSort);
                    gridAdapter.Refresh(infoListMap[type]);
                }
                
                InfoView(type);
                break;
            //伙伴
            case EShopItemType.Agent:
                gridAdapter.SetActive(false);
                agentGridAdapter.SetActive(true);
                subTypeListWidget.SetActive(false);
                if (infoListMap.ContainsKey(type))
                {
                    infoListMap[type].Sort(OnItemListSort);
                    agentGridAdapter.Refresh(infoListMap[type]);
                }
                InfoView(type);
                break;
        }
    }
    /// <summary>
    /// Moves the grid into the space of the hidden sub-type list by adding deltaHeight.y to both
    /// its height and its anchor. With a default height of 400 and a delta of 60, the grid becomes
    /// 460 tall and shifts up 60. The type's remembered entry is then rebroadcast, possibly as
    /// null, and this panel's own OnItemSelected listener receives it and runs UpdatePanel.
    /// </summary>
    void InfoView(int type)
    {
        gridView.sizeDelta = defaultHeight + new Vector2(0, deltaHeight.y);
        gridView.anchoredPosition = defaultAnchor + new Vector2(0, deltaHeight.y);
        ShopItemInfo info=null;
        selectedInfoMap.TryGetValue(type, out info);
        if (info != null)
        {
            descripObj.gameObject.SetActive(info.hasMessage);
            descripeMessage.text = ShopItemInfo.GetDescripetion(info);
            // The description box is resized to the text's preferred height plus 30 pixels. For
            // example, a 90-pixel text gives a 120-pixel box, and the width is kept.
            descripObj.sizeDelta = new Vector2(descripObj.sizeDelta.x, descripeMessage.preferredHeight + 30);
        }
        else
            descripObj.gameObject.SetActive(false);
        EventManager.instance.BroadCast<ShopItemInfo>(EventID.ShopPanel_Item_Selected, info);
    }

    /// <summary>
    /// Goes through the SetActive override, so opening triggers a data request rather than showing
    /// the window at once.
    /// </summary>
    void OnPanelOpened()
    {
        SetActive(true);
    }

    /// <summary>
    /// Records the choice per type. An owned item also becomes that type's equipped entry and is
    /// broadcast as equipped. The server hears of it only when SendEquip runs on leaving. A null
    /// info clears selectedInfo but leaves both maps untouched.
    /// </summary>
    void OnItemSelected(ShopItemInfo info)
    {
        selectedInfo = info;

        if (info != null)
        {
            if (!selectedInfoMap.ContainsKey(info.type))
            {
                selectedInfoMap.Add(info.type, info);
            }
            else
            {
                selectedInfoMap[info.type] = info;
            }

            if (info.isOwned)
            {
                if (equipedInfoMap.ContainsKey(info.type))
                {
                    equipedInfoMap[info.type] = info;
                }
                else
                {
                    equipedInfoMap.Add(info.type, info);
                }
                EventManager.instance.BroadCast<ShopItemInfo>(EventID.ShopPanel_Item_Equiped, info);
            }
            // Only hat, backpack and skill entries show the description box. Other types hide it.
            if (info.type == (int)EShopItemType.Hat || info.type == (int)EShopItemType.BackPack || info.type == (int)EShopItemType.Skill || info.type == (int)EShopItemType.SkillPassive)//头饰背包特殊需求
            {
                descripObj.gameObject.SetActive(info.hasMessage);
                descripeMessage.text = ShopItemInfo.GetDescripetion(info);
                descripObj.sizeDelta = new Vector2(descripObj.sizeDelta.x, descripeMessage.preferredHeight + 30);
            }
            else
                descripObj.gameObject.SetActive(false);
        }

        UpdatePanel();
    }

    /// <summary>
    /// The value passed is an EShopItemType, used by the parachute types. After refreshing the
    /// grid, the stored selected and equipped entries for that type are rebroadcast, and either may
    /// be null.
    /// </summary>
    void OnItemSubTypeSelected(int type)
    {
        selectedSubTypeIndex = type;

        if (infoListMap.ContainsKey(type))
        {
            infoListMap[type].Sort(OnItemListSort);
            gridAdapter.Refresh(infoListMap[type]);
        }
        ShopItemInfo info = null;
        selectedInfoMap.TryGetValue(type, out info);
        EventManager.instance.BroadCast<ShopItemInfo>(EventID.ShopPanel_Item_Selected, info);
        // TryGetValue sets info to null when the key is missing, so the equipped broadcast never
        // carries the selected entry by accident.
        equipedInfoMap.TryGetValue(type, out info);
        EventManager.instance.BroadCast<ShopItemInfo>(EventID.ShopPanel_Item_Equiped, info);
    }

    /// <summary>
    /// Runs when a currency is chosen for selectedInfo. The price and localized currency name come
    /// from the cash item's static data and stay empty when that data has no ByteBuffer. Gold and
    /// silver compare the player's balance with the item's cash1 or cash2. Hat and backpack compare
    /// a chip count with obj.Count. An unknown currency shows nothing.
    /// </summary>
    private void BuyUseCash(CashDTO obj)
    {
        if (selectedInfo != null)
        {
            string price = string.Empty;
            string name = string.Empty;
            var cashItem = StaticDataManager.instance.getCashItem(obj.CashType);

            if (cashItem.ByteBuffer != null)
            {
                price = NumericStringManager.instance.GetNumber(obj.Count);
                name = StaticDataManager.instance.GetLocalizationText(cashItem.Name);
            }
            GameConfig gameConfig = StaticDataManager.instance.GetGameConfig();
            PlayerPM playerPM = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
            switch ((CashType)obj.CashType)
            {
                case CashType.gold:
                    if(playerPM.cash1>=selectedInfo.cash1)
                    {
                        MessageBox.Show(18021, 18022, EMsgBtnType.Yes, OnMsgBoxGoldBuyConfirmClicked, EMsgBtnType.No, null, price, name);
                    }
                    else
                    {
                        // An insufficient gold balance offers a recharge. The other currencies
                        // show a single-button notice instead.
                        MessageBox.Show(18021, 18043, EMsgBtnType.Yes, OnMsgBoxTransConfirmClicked, EMsgBtnType.No, null);
                    }
                    break;
                case CashType.siliver:
                    if(playerPM.cash2>=selectedInfo.cash2)
                    {
                        MessageBox.Show(18021, 18022, EMsgBtnType.Yes, OnMsgBoxSilverBuyConfirmClicked, EMsgBtnType.No, null, price, name);
                    }
                    else
                    {
                        MessageBox.Show(18021, 19182, EMsgBtnType.Confirm);
                    }
                    break;
                case CashType.hat:
                    // The chip count is 0 when the player has no entry under Cash3RId. For
                    // example, 5 chips against a count of 8 shows the notice.
                    int hatAmount = playerPM.chipMap.ContainsKey(gameConfig.Cash3RId) ? (int)playerPM.chipMap[gameConfig.Cash3RId] : 0;
                    if (hatAmount >= obj.Count)
                    {
                        MessageBox.Show(18021, 18022, EMsgBtnType.Yes, OnMsgBoxHatBuyConfirmClicked, EMsgBtnType.No, null, price, name);
                    }
                    else
                    {
                        MessageBox.Show(18021, 18112, EMsgBtnType.Confirm);
                    }
                    break;
                case CashType.backpack:
                    // Same check as the hat case, but for the chips held under Cash4RId.
                    int backpackAmount = playerPM.chipMap.ContainsKey(gameConfig.Cash4RId) ? (int)playerPM.chipMap[gameConfig.Cash4RId] : 0;
                    if (backpackAmount >= obj.Count)
                    {
                        MessageBox.Show(18021, 18022, EMsgBtnType.Yes, OnMsgBoxBackPackBuyConfirmClicked, EMsgBtnType.No, null, price, name);
                    }
                    else
                    {
                        MessageBox.Show(18021, 18113, EMsgBtnType.Confirm);
                    }
                    break;
                default:
                    break;
            }
            return;

        }
    }

    /// <summary>
    /// The enum value itself is sent as the currency id. selectedInfo is read when the box is
    /// confirmed, not when it was shown.
    /// </summary>
    void OnMsgBoxBackPackBuyConfirmClicked()
    {
        CtiCommoncmd.instance.SendBuy((int)CashType.backpack, selectedInfo.id);
    }

    /// <summary>
    /// Like the backpack case, it sends the hat enum value and reads selectedInfo when the box is
    /// confirmed.
    /// </summary>
    void OnMsgBoxHatBuyConfirmClicked()
    {
        CtiCommoncmd.instance.SendBuy((int)CashType.hat, selectedInfo.id);
    }

    /// <summary>
    /// A negative cash value means the item is not sold for that currency. With cash1=100 and
    /// cash2=-1, only the gold prompt appears. With both values non-negative, the buy panel opens
    /// so a currency can be picked, which leads on to BuyUseCash. With both negative, nothing
    /// happens.
    /// </summary>
    void OnBuyBtnClicked(UIEvent e)
    {
        if (selectedInfo != null)
        {
            if (selectedInfo.cash1 >= 0 && selectedInfo.cash2 < 0)
            {
                if (ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().cash1 >= selectedInfo.cash1)
                {
                    MessageBox.Show(18021, 18022, EMsgBtnType.Yes, OnMsgBoxGoldBuyConfirmClicked, EMsgBtnType.No, null,
                       NumericStringManager.instance.GetNumber(selectedInfo.cash1),
                       StaticDataManager.instance.GetLocalizationText(SLocalization.COIN_CODE));
                }
                else
                {
                    MessageBox.Show(18021, 18043, EMsgBtnType.Yes, OnMsgBoxTransConfirmClicked, EMsgBtnType.No, null);
                }
               
            }
            else if (selectedInfo.cash2 >= 0 && selectedInfo.cash1 < 0)
            {
                if (ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().cash2 >= selectedInfo.cash2)
                {
                    MessageBox.Show(18021, 18022, EMsgBtnType.Yes, OnMsgBoxSilverBuyConfirmClicked, EMsgBtnType.No, null,
                       NumericStringManager.instance.GetNumber(selectedInfo.cash2),
                       StaticDataManager.instance.GetLocalizationText(SLocalization.IvoryCOin_CODE));
                }
                else
                {
                    MessageBox.Show(18021, 19182, EMsgBtnType.Confirm);
                }
            }
            else if (selectedInfo.cash1 >= 0 && selectedInfo.cash2 >= 0)
            {
                EventManager.instance.BroadCast<ShopItemInfo>(EventID.ShopPanel_BuyPanel_Opened, selectedInfo);
            }
        }
    }

    /// <summary>
    /// Opens the recharge window and broadcasts its opened and insufficient-funds events.
    /// </summary>
    void OnMsgBoxTransConfirmClicked()
    {
        var rechargePanel = UIBase<RechargePanel>.CreateWindow("Exporter/UI/Lobby/Prefabs/RechagePanel");
        EventManager.instance.BroadCast(EventID.RechargePanel_Opened);
        EventManager.instance.BroadCast(EventID.EVT_PAY_FROM_NOTIFICATION_OF_INSUFFIENT_FUND);

    }

    /// <summary>
    /// Gold and silver purchases send the currency rid from GameConfig instead of a CashType value.
    /// </summary>
    void OnMsgBoxGoldBuyConfirmClicked()
    {
        CtiCommoncmd.instance.SendBuy(StaticDataManager.instance.GetGameConfig().Cash1RId, selectedInfo.id);
    }

    void OnMsgBoxSilverBuyConfirmClicked()
    {
        CtiCommoncmd.instance.SendBuy(StaticDataManager.instance.GetGameConfig().Cash2RId, selectedInfo.id);
    }

    /// <summary>
    /// Navigates back and hides the panel before sending equip requests. Equipment changes made in
    /// the shop reach the server only through this exit.
    /// </summary>
    void OnReturnBtnClicked(UIEvent e)
    {
        ReturnPanelContainer.GetInstance().Return();
        SetActive(false);
        SendEquip();
    }

    /// <summary>
    /// Only sets the isEquiped flags and selected/equipped entries for the items currently
    /// equipped. It does not clear earlier flags or refresh the grids.
    /// </summary>
    void OnEquipedUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        UpdateEquipedItem();
    }

    /// <summary>
    /// The purchase notice appears only while the panel's GameObject is active. The pay waiting
    /// panel is closed in either case.
    /// </summary>
    void OnOwnedUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        if (gameObject.activeSelf)
        {
            MessageBox.Show(19059, 18024);
        }
        WaitingPanel.TryClose(WaitingID.WaitShopPay);
        // 不重载客户端所有数据
        UpdateOwnedItem();
        curCountText.text = NumericStringManager.instance.GetNumber(ownedMap.Count);
    }

    /// <summary>
    /// A full rebuild of every entry from the server list.
    /// </summary>
    void OnShopDataUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        UpdateItemList();
    }

    /// <summary>
    /// Compares the new hash with the cached one and fetches the data only when it changed.
    /// </summary>
    void OnShopDataMD5Update(ProxyModelUpdateEvent bubbleevent)
    {
        UpdateMd5();
    }

    /// <summary>
    /// Returns the itemId of the type's selected entry, or 0 when there is none.
    /// </summary>
    int GetSelectedRid(int type)
    {
        ShopItemInfo info;
        if (selectedInfoMap.TryGetValue(type, out info))
        {
            return info.itemId;
        }
        return 0;
    }

    /// <summary>
    /// Returns 0 when no entry is recorded for the type. SendEquip treats 0 as no choice for both
    /// skill slots.
    /// </summary>
    int GetEquipedRid(int type)
    {
        ShopItemInfo info;
        if (equipedInfoMap.TryGetValue(type, out info))
        {
            return info.itemId;
        }
        return 0;
    }

    /// <summary>
    /// The preview is updated only while the GameObject is active. It is chosen by
    /// selectedTypeIndex, not by the selected entry's own type. The parachute preview combines the
    /// selected background and pattern. Backpacks pass true to SetAvatar, and agents also set the
    /// display camera object. The price visibility and both counters are reapplied even while
    /// inactive.
    /// </summary>
    void UpdatePanel()
    {
        if (gameObject.activeSelf)
        {
            if (selectedInfo != null)
            {
                descWidget.SetItem(selectedInfo);

                switch ((EShopItemType)selectedTypeIndex)
                {
                    case EShopItemType.ParachuteBackground:
                    case EShopItemType.ParachutePattern:
                        descWidget.SetParachute(GetSelectedRid((int)EShopItemType.ParachuteBackground), GetSelectedRid((int)EShopItemType.ParachutePattern));
                        break;
                    case EShopItemType.Hat:
                    case EShopItemType.Skill:
                    case EShopItemType.SkillPassive:
                        descWidget.SetAvatar(GetSelectedRid(selectedTypeIndex), false);
                        break;
                    case EShopItemType.BackPack:
                        descWidget.SetAvatar(GetSelectedRid(selectedTypeIndex), true);
                        break;
                    case EShopItemType.Agent:
                        descWidget.SetAvatar(GetSelectedRid(selectedTypeIndex), false);
                        ShopDisplayCamera.SetObj(selectedInfo.itemId);
                        break;
                }
               
                if (selectedInfo.isOwned)
                {
                    priceWidget.SetActive(false);
                }
                else
                {
                    priceWidget.SetActive(true);
                    priceWidget.SetPrice(selectedInfo);
                }
            }
            else
            {
                descWidget.SetItem(null);
            }
        }
        priceWidget.SetActive(selectedInfo != null && !selectedInfo.isOwned);
        curCountText.text = NumericStringManager.instance.GetNumber(ownedMap.Count);
        maxCountText.text = NumericStringManager.instance.GetNumber(infoMap.Count);
    }

    /// <summary>
    /// Order matters. Clearing first returns all pooled entries. Owned items are then rebuilt with
    /// no DTO, and equipped lookups need those entries to exist in infoMap. Server items come last,
    /// and AddInfo skips any rid that already has an entry. Each rid is looked up as a ShopItem,
    /// then a ShopSkill, then a ShopAgent, and an error is logged when none matches. Finally the
    /// window is shown and the remembered type and sub-type are replayed.
    /// </summary>
    void UpdateItemList()
    {
        ClearInfoList();
        UpdateOwnedItem();
        UpdateEquipedItem();

        RepeatedField<ShopItemDTO> list = ProxyModelManager.instance.chijiProxyModelHandler().ShopPM().shopData.Items;
        for (int i = 0; i < list.Count; ++i)
        {
            ShopItem tempItem = default;
            if (StaticDataManager.instance.ShopItemMap.TryGetValue(list[i].Rid, out tempItem))
            {
                AddInfo(tempItem, list[i]);
            }
            else
            {
                ShopSkill tempShopSkill = default;
                if (StaticDataManager.instance.getShopSkillMap().TryGetValue(list[i].Rid, out tempShopSkill))
                {
                    AddInfo(tempShopSkill, list[i]);
                }
                else
                {
                    ShopAgent tempShopAgent = default;
                    if (StaticDataManager.instance.getShopAgentMap().TryGetValue(list[i].Rid, out tempShopAgent))
                    {
                        AddInfo(tempShopAgent, list[i]);
                    }
                    else
                    {
                        Debug.LogError("ShopItem " + list[i].Rid + " does not have Static Data");
                    }
                }
            }
        }
        WaitingPanel.TryClose(WaitingID.WaitingPanel);
        RealActive(true);

        OnShopTypeSelected(selectedTypeIndex);
        OnItemSubTypeSelected(selectedSubTypeIndex);
        UpdatePanel();
    }

    /// <summary>
    /// Scans the shop skill table for the first entry whose SkillID equals itemId and returns that
    /// entry's Rid, or -1 when none matches. The cost grows with the table's size, and
    /// UpdateOwnedItem calls it once per collected id.
    /// </summary>
    int getSkillRidByItemId(int itemId) {
        foreach(var pair in StaticDataManager.instance.getShopSkillMap()){
            if(pair.Value.SkillID == itemId){
                return pair.Value.Rid;
            }
        }
        return -1;
    }

    /// <summary>
    /// Same scan as getSkillRidByItemId over the shop agent table, matching on AgentID and
    /// returning -1 when nothing matches.
    /// </summary>
    int getAgentRidByItemId(int itemId)
    {
        foreach (var pair in StaticDataManager.instance.getShopAgentMap())
        {
            if (pair.Value.AgentID == itemId)
            {
                return pair.Value.Rid;
            }
        }
        return -1;
    }

    /// <summary>
    /// Collects every id the player counts as owning, of all kinds. These are the config defaults,
    /// the skills of each owned agent, at most one MVP agent, and the player's owned collections.
    /// Each id is mapped to a shop rid and gets an entry if it has none. The entry is then marked
    /// owned and counted, and broadcast once per info.id. An id may appear more than once, for
    /// example a default hat that is also in ownedHat, and the ownedMap check stops a second
    /// broadcast.
    /// </summary>
    void UpdateOwnedItem(bool init = false)
    {
        ownedMap.Clear();

        RepeatedField<int> ownedSkills = new RepeatedField<int>();
        PlayerPM playerPM = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();

        int defaultParachutePattern = StaticDataManager.instance.GetGameConfig().DefaultParachute;
        int defaultParachuteBackground = StaticDataManager.instance.GetGameConfig().DefaultParachuteBase;

        int defaultHat = StaticDataManager.instance.GetGameConfig().DefaultHat;
        int defaultHat2 = StaticDataManager.instance.GetGameConfig().DefaultHat2;

        int defaultBackpack = StaticDataManager.instance.GetGameConfig().DefaultBackpack;
        int defaultBackpack2 = StaticDataManager.instance.GetGameConfig().DefaultBackpack2;

        int defaultSkill = StaticDataManager.instance.GetGameConfig().DefaultSkill;
        ownedSkills.Add(defaultParachutePattern);
        ownedSkills.Add(defaultParachuteBackground);
        ownedSkills.Add(defaultHat);
        ownedSkills.Add(defaultBackpack);
        ownedSkills.Add(defaultHat2);
        ownedSkills.Add(defaultBackpack2);
        ownedSkills.Add(defaultSkill);
        for (int i = 0; i < playerPM.agents.Count; ++i)
        {
            Agent agent = StaticDataManager.instance.getAgent(playerPM.agents[i]);
            if (agent.ByteBuffer != null)
            {
                for (int j = 0; j < agent.SkillLength; j++)
                {
                    Skill skill = StaticDataManager.instance.getSkill(agent.Skill(j));
                    if (skill.ByteBuffer != null)
                        ownedSkills.Add(skill.Rid);
                }
            }
        }
        var mvpDictionaryQuerier = StaticDataManager.instance.getMvpMap().GetEnumerator();
        while (mvpDictionaryQuerier.MoveNext())
        {
            Mvp mvp = mvpDictionaryQuerier.Current.Value;
            if (mvp.ByteBuffer != null)
            {
                // Adds the agent of the first MVP row with a Discount other than 1 and remaining
                // time above 0, then stops, so at most one MVP agent is added.
                if (mvp.Discount != 1 && MonthCardPanel.GetRemainTime(playerPM.mvpDiscountRemainTime, mvp) > 0)
                {
                    ownedSkills.Add(mvp.AgentID);
                    break;
                }
            }
        }
        ownedSkills.AddRange(playerPM.playerOwnedParachute.Keys);
        ownedSkills.AddRange(playerPM.playerOwnedParachuteBase.Keys);
        ownedSkills.AddRange(playerPM.ownedHat.Keys);
        ownedSkills.AddRange(playerPM.ownedBackpack.Keys);
        ownedSkills.AddRange(playerPM.skills);
        ownedSkills.AddRange(playerPM.agents);

        int index = 0;
        for (int i = 0; i < ownedSkills.Count; i++)
        {
            // The id is first looked up as a skill and then as an agent. This result is used only
            // when shopIdMap has no entry for the id.
            int skillRid = getSkillRidByItemId(ownedSkills[i]);
            if (skillRid == -1)
            {
                skillRid = getAgentRidByItemId(ownedSkills[i]);
            }
            // Id mapping, for example: an id in shopIdMap uses the mapped rid. An id outside it
            // that resolves to a shop skill rid of 7001 uses 7001. An id that resolves to neither
            // keeps its raw value.
            if (!StaticDataManager.instance.shopIdMap.ContainsKey(ownedSkills[i]))
            {
                index = ownedSkills[i];
                if (skillRid != -1)
                {
                    if (!StaticDataManager.instance.getShopSkillMap().ContainsKey(skillRid)&&!StaticDataManager.instance.getShopAgentMap().ContainsKey(skillRid))
                    {
                        continue;
                    }
                    index = skillRid;
                }
            }
            else
            {
                index = StaticDataManager.instance.shopIdMap[ownedSkills[i]];
            }

            
            ShopItemInfo info;
            if (!infoMap.TryGetValue(index, out info))
            {
                ShopItem tempItem = default;
                if (StaticDataManager.instance.ShopItemMap.TryGetValue(index, out tempItem))
                {
                    info = AddInfo(tempItem, null);
                }
                else
                {
                    ShopSkill tempShopSkill = default;
                    if (StaticDataManager.instance.getShopSkillMap().TryGetValue(index, out tempShopSkill))
                    {
                        info = AddInfo(tempShopSkill, null);
                    }
                    else
                    {
                        ShopAgent tempShopAgent = default;
                        if (StaticDataManager.instance.getShopAgentMap().TryGetValue(index, out tempShopAgent))
                        {
                            info = AddInfo(tempShopAgent, null);
                        }
                        else if (index == defaultParachutePattern || playerPM.playerOwnedParachute.ContainsKey(index))
                        {
                            info = AddInfo(index, (int)EShopItemType.ParachutePattern);
                        }
                        else if (index == defaultParachuteBackground || playerPM.playerOwnedParachuteBase.ContainsKey(index))
                        {
                            info = AddInfo(index, (int)(int)EShopItemType.ParachuteBackground);
                        }
                        else if (index == defaultHat || index == defaultHat2 || playerPM.ownedHat.ContainsKey(index))
                        {
                            info = AddInfo(index, (int)EShopItemType.Hat);
                        }
                        else if (index == defaultBackpack || index == defaultBackpack2 || playerPM.ownedBackpack.ContainsKey(index))
                        {
                            info = AddInfo(index, (int)EShopItemType.BackPack);
                        }
                        else if(playerPM.agents.Contains(index))
                        {
                            info = AddInfo(index, (int)EShopItemType.Agent);
                        }
                        else if (playerPM.skills.Contains(index))
                        {
                            info = AddInfo(index, (int)EShopItemType.Skill);
                        }
                    }
                }
            }

            // info stays null when the id matched no table or collection, and such ids are
            // skipped.
            if (info != null)
            {
                info.isOwned = true;
                info.count = info.GetItemNum(index, info.type);
              
                if (!ownedMap.ContainsKey(info.id))
                {
                    ownedMap.Add(info.id, info);
                    EventManager.instance.BroadCast<ShopItemInfo>(EventID.ShopPanel_Item_Owned, info);

                    // If the newly owned entry is the current selection, it also becomes the
                    // equipped entry for its type, the same as selecting an owned item.
                    if (info == selectedInfo && info.isOwned)
                    {
                        if (equipedInfoMap.ContainsKey(info.type))
                        {
                            equipedInfoMap[info.type] = info;
                        }
                        else
                        {
                            equipedInfoMap.Add(info.type, info);
                        }
                    }
                }
                
            }
        }

        UpdatePanel();
    }

    /// <summary>
    /// The player's equipped ids are read one slot at a time. A 0 for either parachute part, the
    /// hat or the backpack is replaced by its config default. The skill, passive skill and agent
    /// slots are passed through unchanged, even when 0.
    /// </summary>
    void UpdateEquipedItem()
    {
        int parachuteBase = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().equipParachute.ParachuteRId;
        if (parachuteBase == 0) { parachuteBase = StaticDataManager.instance.GetGameConfig().DefaultParachute; }
        AddEquipedInfo(parachuteBase);

        parachuteBase = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().equipParachute.ParachuteBaseRId;
        if (parachuteBase == 0) { parachuteBase = StaticDataManager.instance.GetGameConfig().DefaultParachuteBase; }
        AddEquipedInfo(parachuteBase);

        parachuteBase = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().equipHat;
        if (parachuteBase == 0) { parachuteBase = StaticDataManager.instance.GetGameConfig().DefaultHat; }
        AddEquipedInfo(parachuteBase);

        parachuteBase = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().equipBackpack;
        if (parachuteBase == 0) { parachuteBase = StaticDataManager.instance.GetGameConfig().DefaultBackpack; }
        AddEquipedInfo(parachuteBase);

        parachuteBase = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().equipSkill;
        AddEquipedInfo(parachuteBase);

        parachuteBase = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().equipPassiveSkill;
        AddEquipedInfo(parachuteBase);

        parachuteBase = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().equipAgent;
        AddEquipedInfo(parachuteBase);
    }

    /// <summary>
    /// A changed hash asks for full data, whose arrival runs UpdateItemList and shows the window.
    /// An unchanged hash shows the window with the existing entries. The hash is cached in both
    /// cases, so a repeated event with the same hash does not fetch again.
    /// </summary>
    void UpdateMd5()
    {
        ByteString temp = ProxyModelManager.instance.chijiProxyModelHandler().ShopPM().shopDataMD5.Md5;
        if (temp != cachedMd5)
        {
            SendNeedData(true);
        }
        else
        {
            WaitingPanel.TryClose(WaitingID.WaitingPanel);
            RealActive(true);
        }
        cachedMd5 = temp;
    }

    /// <summary>
    /// Returns every pooled entry through Release, so none of them may be used afterwards. The
    /// per-type lists are emptied but their keys are kept, and ownedMap is cleared too.
    /// </summary>
    void ClearInfoList()
    {
        Dictionary<int, ShopItemInfo>.Enumerator infoQuerier = infoMap.GetEnumerator();
        while (infoQuerier.MoveNext())
        {
            infoQuerier.Current.Value.Release();
        }
        infoQuerier.Dispose();

        infoMap.Clear();

        Dictionary<int, List<ShopItemInfo>>.Enumerator listQuerier = infoListMap.GetEnumerator();
        while (listQuerier.MoveNext())
        {
            listQuerier.Current.Value.Clear();
        }
        listQuerier.Dispose();
        ownedMap.Clear();
    }

    /// <summary>
    /// Rejects DTOs whose Status is 2, while a null DTO, as used for owned items, is accepted. It
    /// also returns null when the rid already has an entry. Otherwise it takes a ShopItemInfo from
    /// the Meta pool, adapts it and indexes it by rid. The entry is added to its type's list, which
    /// is created on first use.
    /// </summary>
    ShopItemInfo AddInfo(ShopItem item, ShopItemDTO dto)
    {
        if (dto == null || dto.Status != 2)
        {
            if (!infoMap.ContainsKey(item.Rid))
            {
                ShopItemInfo info = SmartReferencePool.instance.Fetch<ShopItemInfo>((int)EngineConst.EPool.Meta);
                info.Adapt(item, dto);
                infoMap.Add(item.Rid, info);

                List<ShopItemInfo> list;
                if (!infoListMap.TryGetValue(info.type, out list))
                {
                    list = new List<ShopItemInfo>();
                    infoListMap.Add(info.type, list);
                }

                // infoMap is keyed by rid but the list is deduplicated by info.id. Two rids that
                // adapt to the same id therefore yield two map entries but only one grid cell.
                if (list.Find(delegate (ShopItemInfo x) { return x.id == info.id; }) == null)
                {
                    list.Add(info);
                }

                return info;

            }
        }
        return null;
    }

    /// <summary>
    /// Same path as the ShopItem overload, adapting a ShopSkill row instead.
    /// </summary>
    ShopItemInfo AddInfo(ShopSkill item, ShopItemDTO dto)
    {
        if (dto == null || dto.Status != 2)
        {
            if (!infoMap.ContainsKey(item.Rid))
            {
                ShopItemInfo info = SmartReferencePool.instance.Fetch<ShopItemInfo>((int)EngineConst.EPool.Meta);
                info.Adapt(item, dto);
                infoMap.Add(item.Rid, info);

                List<ShopItemInfo> list;
                if (!infoListMap.TryGetValue(info.type, out list))
                {
                    list = new List<ShopItemInfo>();
                    infoListMap.Add(info.type, list);
                }

                if (list.Find(delegate (ShopItemInfo x) { return x.id == info.id; }) == null)
                {
                    list.Add(info);
                }

                return info;

            }
        }
        return null;
    }

    /// <summary>
    /// Same path as the ShopItem overload, adapting a ShopAgent row instead.
    /// </summary>
    ShopItemInfo AddInfo(ShopAgent item, ShopItemDTO dto)
    {
        if (dto == null || dto.Status != 2)
        {
            if (!infoMap.ContainsKey(item.Rid))
            {
                ShopItemInfo info = SmartReferencePool.instance.Fetch<ShopItemInfo>((int)EngineConst.EPool.Meta);
                info.Adapt(item, dto);
                infoMap.Add(item.Rid, info);

                List<ShopItemInfo> list;
                if (!infoListMap.TryGetValue(info.type, out list))
                {
                    list = new List<ShopItemInfo>();
                    infoListMap.Add(info.type, list);
                }

                if (list.Find(delegate (ShopItemInfo x) { return x.id == info.id; }) == null)
                {
                    list.Add(info);
                }

                return info;

            }
        }
        return null;
    }

    /// <summary>
    /// Has no status or existence check. Dictionary.Add throws on a repeated rid, so callers must
    /// check infoMap first, as UpdateOwnedItem does with TryGetValue.
    /// </summary>
    ShopItemInfo AddInfo(int rid, int type)
    {
        ShopItemInfo info = SmartReferencePool.instance.Fetch<ShopItemInfo>((int)EngineConst.EPool.Meta);
        info.Adapt(rid, type);
        infoMap.Add(rid, info);

        List<ShopItemInfo> list;
        if (!infoListMap.TryGetValue(info.type, out list))
        {
            list = new List<ShopItemInfo>();
            infoListMap.Add(info.type, list);
        }

        if (list.Find(delegate (ShopItemInfo x) { return x.id == info.id; }) == null)
        {
            list.Add(info);
        }

        return info;
    }

    /// <summary>
    /// Maps the id through shopIdMap, then converts a skill id or agent id to its shop rid. The
    /// converted rid can be -1, which matches no entry. If an entry exists, it becomes both the
    /// selected and the equipped entry of its type, so equipped items start out preselected. An
    /// unknown rid changes nothing.
    /// </summary>
    void AddEquipedInfo(int rid)
    {
        if (StaticDataManager.instance.shopIdMap.ContainsKey(rid))
        {
            rid = StaticDataManager.instance.shopIdMap[rid];
        }

        if (StaticDataManager.instance.getSkillMap().ContainsKey(rid))
        {
            rid = getSkillRidByItemId(rid);
        }
        if (StaticDataManager.instance.getAgentMap().ContainsKey(rid))
        {
            rid = getAgentRidByItemId(rid);
        }
        ShopItemInfo info;
        if (infoMap.TryGetValue(rid, out info))
        {
            if (selectedInfoMap.ContainsKey(info.type))
            {
                selectedInfoMap[info.type] = info;
            }
            else
            {
                selectedInfoMap.Add(info.type, info);
            }
            info.isEquiped = true;
            if (equipedInfoMap.ContainsKey(info.type))
            {
                equipedInfoMap[info.type] = info;
            }
            else
            {
                equipedInfoMap.Add(info.type, info);
            }
        }
    }

    /// <summary>
    /// SetActive(true) passes false, and UpdateMd5 passes true when the hash changed.
    /// </summary>
    void SendNeedData(bool flag)
    {
        FetchShopDataParam dto = new FetchShopDataParam();
        dto.NeedData = flag;
        Packet packet = Packet.New((ushort)CTI.CTICommandDefine.CTID_COMMAND_FETCH_SHOPPM_DATA_REQ, dto);
        CtiLobbyClient.instance.Send(packet);
    }

    /// <summary>
    /// The parachute request is always sent, carrying 0 for any part with no recorded entry. The
    /// backpack, hat and agent requests are sent only when they differ from the player's current
    /// state. Both skill requests are also skipped when the recorded value is 0.
    /// </summary>
    void SendEquip()
    {
        PlayerPM playerPM = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();

        EquipParachuteParam param = new EquipParachuteParam();
        param.ParachuteBaseRId = GetEquipedRid((int)EShopItemType.ParachuteBackground);
        param.ParachuteRId = GetEquipedRid((int)EShopItemType.ParachutePattern);
        Packet packet = Packet.New((ushort)CTI.CTICommandDefine.CTID_COMMAND_EQUIPPARACHUTE_REQ, param);
        CtiLobbyClient.instance.Send(packet);

        //export issue 上传变化了的Ride
        EquipBackpackParam de_param = new EquipBackpackParam();
        de_param.BackpackRId = GetEquipedRid((int)EShopItemType.BackPack);
        if (de_param.BackpackRId != playerPM.equipBackpack)
        {
            Packet de_packet = Packet.New((ushort)CTI.CTICommandDefine.CTID_COMMAND_EQUIPBACKPACK_REQ, de_param);
            CtiLobbyClient.instance.Send(de_packet);
        }

        EquipHatParam param1 = new EquipHatParam();
        param1.HatRId = GetEquipedRid((int)EShopItemType.Hat);
        if (param1.HatRId != playerPM.equipHat)
        {
            Packet packet1 = Packet.New((ushort)CTI.CTICommandDefine.CTID_COMMAND_EQUIPHAT_REQ, param1);
            CtiLobbyClient.instance.Send(packet1);
        }

        SwitchSkillParam param2 = new SwitchSkillParam();
        param2.SkillRId = GetEquipedRid((int)EShopItemType.Skill);
        if (param2.SkillRId != playerPM.equipSkill && param2.SkillRId != 0)
        {
            Packet packet2 = Packet.New((ushort)CTI.CTICommandDefine.CTID_COMMAND_SWITCHSKILL_REQ, param2);
            CtiLobbyClient.instance.Send(packet2);
        }

        // The same parameter object is reused for the passive slot, still sent with the
        // switch-skill command.
        param2.SkillRId = GetEquipedRid((int)EShopItemType.SkillPassive);
        if (param2.SkillRId != playerPM.equipPassiveSkill && param2.SkillRId != 0)
        {
            Packet packet2 = Packet.New((ushort)CTI.CTICommandDefine.CTID_COMMAND_SWITCHSKILL_REQ, param2);
            CtiLobbyClient.instance.Send(packet2);
        }

        SwitchAgentParam param3 = new SwitchAgentParam();
        param3.AgentRId = GetEquipedRid((int)EShopItemType.Agent);
        if (param3.AgentRId != playerPM.equipAgent)
        {
            Packet packet3 = Packet.New((ushort)CTI.CTICommandDefine.CTID_COMMAND_SWITCHAGENT_REQ, param3);
            CtiLobbyClient.instance.Send(packet3);
        }
    }

    /// <summary>
    /// Showing is deferred. A first activation requests shop data and opens the waiting panel, and
    /// RealActive(true) from UpdateMd5 or UpdateItemList later makes the window visible. Hiding
    /// takes effect at once.
    /// </summary>
    public override void SetActive(bool isActive)
    {
        if (isActive)
        {
            UpdatePanel();
            if (!IsActive)
            {
                SendNeedData(false);
                WaitingPanel.TryOpen(WaitingID.WaitingPanel);
            }
        }
        else
        {
            RealActive(false);
        }
    }
    void RealActive(bool isActive)
    {
        bool oldActive = IsActive;
        base.SetActive(isActive);
        // PanelType is set only when the panel goes from inactive to active, not on repeated
        // shows.
        if (!oldActive && isActive)
            PanelType = Chiji.Gameplay.UI.PanelType.ShopPanel;

        descWidget.SetActive(isActive);
    }

    /// <summary>
    /// Sorts by sort value descending, with ties broken by itemId descending. For example, sort 5
    /// comes before sort 3, and with equal sort values itemId 20 comes before 10.
    /// </summary>
    int OnItemListSort(ShopItemInfo x, ShopItemInfo y)
    {
        if (x.sort < y.sort) { return 1; }
        else if (y.sort < x.sort) { return -1; }
        else
        {
            if (x.itemId > y.itemId) { return -1; }
            else if (y.itemId > x.itemId) { return 1; }
            return 0;
        }
    }

    /// <summary>
    /// Returns the pooled entries before the base class closes the window.
    /// </summary>
    public override void Close()
    {
        ClearInfoList();
        base.Close();
    }
}
