/*
 * Hosts the upgrade window, with a backpack tab (index 0) and a hat tab (index 1), their
 * sub-panels, a hero frame, a skill panel, a description widget and a buy button. SetUIObject
 * builds the child components, shows tab 0 and hides the window. An OpenUpGradePanel event shows
 * it again on the last selected tab. Toggle clicks arrive as UpGradeSelectedNext carrying the tab
 * index; this switches the sub-panels, the camera rotation and the description, and stores the
 * index in oldIndex. ClickBuyBtn reads oldIndex to choose which upgrade request to send.
 */
using Chiji.cache.proxy_model;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using io.dranonix.chiji.fbs;
using UnityEngine;

public class UpGradePanel : UIBase<UpGradePanel>
{
    private enum EWidget
    {
        GroupToggle,
        UpHat,
        UpBackPack,
        HeroFrame,
        BuyBtn,
        returnBtn,
        SkillPanel,
    }


    UpGradeToggleGroup toggleGroup;
    UpHatPanel hatPanel;
    UpBackPackPanel backPackPanel;
    HeroFramePanel heroFrame;

    HeroSkillPanel skillPanel;


    /// <summary>
    /// The last selected tab, where 0 is backpack and 1 is hat; OpenPanel reads it to restore the
    /// view and ClickBuyBtn reads it to pick the purchase.
    /// </summary>
    int oldIndex = 0;

    ShopDescWidget descWidget;

    BuyUseChipComponent buyBtn;

    protected override void SetUIObject()
    {
        TemplateForContainer<HeroContainer, HeroInfo>.GetInstance().InitContainer();
        // Uses the same prefab path that UpGradeGatePanel passes to CreateWindow.
        UIWindow window = Singleton<UIWindowManager>.instance.GetWindow("Exporter/UI/Lobby/Prefabs/UpgradePanel", false);
        window.SetCamera(Singleton<UIWindowManager>.instance.m_uiBaseCamera);
        descWidget = ShopDescWidget.CreateWindow();
        toggleGroup = inventory.AddComponent<UpGradeToggleGroup>((int)EWidget.GroupToggle);
        toggleGroup.Initialize(m_window);

        hatPanel = inventory.AddComponent<UpHatPanel>((int)EWidget.UpHat);
        hatPanel.Initialize(m_window);

        backPackPanel = inventory.AddComponent<UpBackPackPanel>((int)EWidget.UpBackPack);
        backPackPanel.Initialize(m_window);

        heroFrame = inventory.AddComponent<HeroFramePanel>((int)EWidget.HeroFrame);
        heroFrame.Initialize(m_window);

        buyBtn = inventory.AddComponent<BuyUseChipComponent>((int)EWidget.BuyBtn);
        buyBtn.Initialize(m_window);
        UIEventListener.Get(buyBtn.gameObject).SetEvent(UIEventType.PointerClick, ClickBuyBtn);

        GameObject returnBtn = inventory.Get((int)EWidget.returnBtn);
        UIEventListener.Get(returnBtn).SetEvent(UIEventType.PointerClick, ClickReturnBtn);

        skillPanel = inventory.AddComponent<HeroSkillPanel>((int)EWidget.SkillPanel);
        skillPanel.Initialize(m_window);

        // Every sub-panel and descWidget must already exist here, since tab 0 touches them.
        // UpGradeSelected with 0 is then broadcast, the event id UpGradeToggleGroup assigns to
        // itself.
        UpGradeSelected(oldIndex);
        Singleton<EventManager>.instance.BroadCast<int>(EventID.UpGradeSelected, 0);
        // This goes through the SetActive override, so descWidget and the skill panel are hidden
        // too.
        SetActive(false);
        base.SetUIObject();
    }


    protected override void RegisterListener()
    {
        Singleton<EventManager>.instance.RegisterListener(EventID.OpenUpGradePanel, OpenPanel);
        Singleton<EventManager>.instance.RegisterListener<bool>(EventID.HeroSkillSetPanel, HeroSkillSetPanel);
        Singleton<EventManager>.instance.RegisterListener<int>(EventID.UpGradeSelectedNext, UpGradeSelected);
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        Singleton<EventManager>.instance.RemoveListener(EventID.OpenUpGradePanel, OpenPanel);
        Singleton<EventManager>.instance.RemoveListener<bool>(EventID.HeroSkillSetPanel, HeroSkillSetPanel);
        Singleton<EventManager>.instance.RemoveListener<int>(EventID.UpGradeSelectedNext, UpGradeSelected);
        TemplateForContainer<HeroContainer, HeroInfo>.GetInstance().ClearMQWhileClose();
        base.RemoveListener();
    }

    void HeroSkillSetPanel(bool obj)
    {
        // True (skill setup open) hides the toggle group and hero frame and shows the display
        // camera and description; false does the reverse.
        this.toggleGroup.SetActive(!obj);
        this.heroFrame.SetActive(!obj);
        ShopDisplayCamera.SetActive(obj);
        descWidget.SetActive(obj);
    }

    void UpGradeSelected(int obj)
    {
        // Indexes other than 0 and 1 change no widgets but are still stored in oldIndex, after
        // which the buy button sends nothing.
        switch (obj)
        {
            case 0:
                hatPanel.SetActive(false);
                backPackPanel.SetActive(true);
                backPackPanel.RefressBag();

                this.heroFrame.SetActive(false);
                ShopDisplayCamera.SetActive(true);
                // The display camera is rotated 180 for the backpack tab and set to 0 for the hat
                // tab.
                ShopDisplayCamera.SetRotate(180f);
                descWidget.SetActive(true);
                descWidget.SetDescprib(18145);
                buyBtn.SetActive(true);
                Singleton<EventManager>.instance.BroadCast(EventID.EVT_OPEN_REFINE_BAG_UI);
                break;
            case 1:
                hatPanel.SetActive(true);
                hatPanel.RefressHat();

                backPackPanel.SetActive(false);
                this.heroFrame.SetActive(false);
                ShopDisplayCamera.SetActive(true);
                ShopDisplayCamera.SetRotate(0);
                descWidget.SetActive(true);
                descWidget.SetDescprib(18133);
                buyBtn.SetActive(true);
                Singleton<EventManager>.instance.BroadCast(EventID.EVT_OPEN_REFINE_HAT_UI);
                break;
            default:
                break;
        }
        oldIndex = obj;
    }


    void OpenPanel()
    {
        if (!this.gameObject.activeSelf)
        {
            this.PanelType = PanelType.UpGradePanel;
        }
        SetActive(true);
        // Reapplying the stored tab refreshes that sub-panel from current player data on every
        // open.
        UpGradeSelected(oldIndex);
    }

    void ClickGotoShopBtn(UIEvent obj)
    {
        // A shop window is created only if none exists, then this panel closes through the same
        // path as the return button.
        if (!ShopPanel.HasWindow())
        {
            ShopPanel.CreateWindow();
        }
        Singleton<EventManager>.instance.BroadCast(EventID.ShopPanel_Opened);
        ClickReturnBtn(null);
    }

    void ClickBuyBtn(UIEvent obj)
    {
        PlayerPM playerPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
        GameConfig gameConfig = Singleton<Chiji.Game.Data.StaticDataManager>.instance.GetGameConfig();
        switch (oldIndex)
        {
            case 0:
                // Gets the price of the next backpack level; a null ByteBuffer means there is no
                // next level, so nothing is sent.
                CashData cashData = BuyUseChipComponent.GetCashData( UpGradeType.bag, playerPM.backpackLevel + 1);
                if (cashData.ByteBuffer != null)
                {
                    // When CheckCash on Cash4RId fails for that count, the method returns before
                    // any packet is sent.
                    if (!CashCheckTools.CheckCash(gameConfig.Cash4RId, cashData.Count))
                    {
                        return;
                    }
                    // An empty packet with code 8048 asks for the backpack upgrade (8047 below is
                    // the hat). The shown values are refreshed by the sub-panels' proxy-model
                    // handlers, not here.
                    Packet pkg = Packet.Empty(8048);
                    CtiLobbyClient.instance.Send(pkg, true);
                    Singleton<EventManager>.instance.BroadCast(EventID.EVT_REFINE_BAG);
                }
                break;
            case 1:
                CashData cashDataHat = BuyUseChipComponent.GetCashData(UpGradeType.hat, playerPM.hatLevel + 1);
                if (cashDataHat.ByteBuffer != null)
                {
                    if (!CashCheckTools.CheckCash(gameConfig.Cash3RId,
                cashDataHat.Count)) { return; }
                    Packet hatPkg = Packet.Empty(8047);
                    CtiLobbyClient.instance.Send(hatPkg, true);
                    Singleton<EventManager>.instance.BroadCast(EventID.EVT_REFINE_HAT);
                }
                break;
            default:
                break;
        }
    }

    void ClickReturnBtn(UIEvent obj)
    {
        // While the skill panel is open, the first click only closes it by broadcasting
        // HeroSkillSetPanel(false); a second click closes the window.
        if (this.skillPanel.IsActive)
        {
            Singleton<EventManager>.instance.BroadCast<bool>(EventID.HeroSkillSetPanel, false);
            return;
        }
        if (this.gameObject.activeSelf)
        {
            ReturnPanelContainer.GetInstance().Return();
        }
        ShopDisplayCamera.SetActive(false);
        SetActive(false);
    }

    public override void SetActive(bool isActive)
    {
        // On hide, the skill panel closes and HeroSkillSetPanel(false) restores the toggle group
        // and hero frame and hides the camera. On show, the avatar receives the equipped backpack
        // and hat.
        this.descWidget.SetActive(isActive);
        if (!isActive)
        {
            skillPanel.SetActive(isActive);
            HeroSkillSetPanel(isActive);
        }
        else
        {
            PlayerPM playerPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
            ShopDisplayCamera.SetAvatar(playerPM.equipBackpack, Chiji.Util.CtiUtility.LocalPlayerGender());
            ShopDisplayCamera.SetAvatar(playerPM.equipHat, Chiji.Util.CtiUtility.LocalPlayerGender());
        }
        base.SetActive(isActive);
    }

    public override void Close()
    {
        base.Close();
        HeroContainer con = TemplateForContainer<HeroContainer, HeroInfo>.GetInstance();
        // The hero container that SetUIObject initialized is cleared after the base close.
        con.ClearConitainer();
    }
}
