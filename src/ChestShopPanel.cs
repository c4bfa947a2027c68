/*
 * Hosts the chest shop window. On setup it initializes the shared ShopChestContainer, builds the
 * chest frame and both purchase popups as children, sends an empty request with id 8040 and starts
 * hidden. The ChestShopPanelOpen event shows it, and the return button or SetActive(false) hides
 * it along with both popups. While it exists, Update polls the container's refresh countdown every
 * three seconds and sends request 8044 once it has run out. Closing empties the container, and
 * removing listeners clears its queue.
 */
using SA.Common.Pattern;
using UnityEngine;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Network;

public class ChestShopPanel : UIBase<ChestShopPanel>
{
    private LocalTime refressTime;//刷新倒计时
    private GoldChestBuyPop goldChest;
    private ItemGetPop itemGet;

    /// <summary>
    /// Seconds gathered since the last refresh check; it is reset to zero rather than reduced by
    /// three, so leftover time is dropped.
    /// </summary>
    private float updateTime;

    protected override void SetUIObject()
    {
       
        TemplateForContainer<ShopChestContainer, ShopChest>.GetInstance().InitContainer();
        ChestFrameComponent childWindow = inventory.AddComponent<ChestFrameComponent>((int)EWidget.chestFrame) as ChestFrameComponent;
        childWindow.Initialize(m_window);
        GameObject returnGO = inventory.Get((int)EWidget.returnBtn);
        UIEventListener.Get(returnGO).SetEvent(UIEventType.PointerClick, ReturnBtnClick);

        goldChest = inventory.AddComponent<GoldChestBuyPop>((int)EWidget.goldChestBuy) as GoldChestBuyPop;
        goldChest.Initialize(m_window);

        itemGet = inventory.AddComponent<ItemGetPop>((int)EWidget.ChestItemGet) as ItemGetPop;
        itemGet.Initialize(m_window);

        FetchChestData();
        SetActive(false);
        base.SetUIObject();
    }

    private void FetchChestData()
    {
        Packet packet = Packet.Empty(8040);
        CtiBaseNetworkClient<CtiLobbyClient>.instance.Send(packet);
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener(EventID.ChestShopPanelOpen, OpenChestShop);
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener(EventID.ChestShopPanelOpen, OpenChestShop);
        TemplateForContainer<ShopChestContainer, ShopChest>.GetInstance().ClearMQWhileClose();
        base.RemoveListener();
    }

    public override void Close()
    {
        base.Close();
        ShopChestContainer container = TemplateForContainer<ShopChestContainer, ShopChest>.GetInstance();
        container.ClearConitainer();
    }
    private void OpenChestShop()
    {
        // PanelType is set only on the first open; an event that arrives while the panel is
        // already shown keeps the current type.
        if (!gameObject.activeSelf)
        {
            PanelType = PanelType.ChestShop;
        }
        SetActive(true);
    }
    public override void SetActive(bool isActive)
    {
        // Hiding also hides both purchase popups so none stays over a hidden shop; showing leaves
        // them as they are.
        if (!isActive)
        {
            goldChest.SetActive(isActive);
            itemGet.SetActive(isActive);
        }
        base.SetActive(isActive);
    }
    private void ReturnBtnClick(UIEvent obj)
    {


        // The return stack is popped only when the panel is visible; a click on a hidden panel
        // only hides it.
        if (gameObject.activeSelf)
        {
            ReturnPanelContainer.GetInstance().Return();
        }
        SetActive(false);

    }
    enum EWidget
    {
        returnBtn=0,
        chestList=1,
        chestFrame=2,
        unlockPop=3,
        timeChestBuy=4,
        goldChestBuy=5,
        ChestItemGet=6,
    }

    private void Update()
    {
        updateTime += Time.deltaTime;
        if (updateTime < 3.0f)
            return;
        updateTime = 0;
        refressTime = TemplateForContainer<ShopChestContainer, ShopChest>.GetInstance().GetRefressTime();
        // While the countdown stays ended, request 8044 is sent again at every three-second check.
        if (refressTime.IsTimeEnd())
        {
            Packet packet = Packet.Empty(8044);
            CtiBaseNetworkClient<CtiLobbyClient>.instance.Send(packet);
        }
    }
}
