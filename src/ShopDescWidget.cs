/*
 * Shows the lobby shop's detail panel, with either an item name or a description text, plus buy
 * and equip buttons for the selected hero, and passes touch input on to the shop display camera.
 * CreateWindow returns the one widget tied to the panel's window. Init binds the child widgets and
 * hooks up their events. The listeners then keep the panel in step with the hero selection and
 * skill-panel events. RefressUI stores the hero that the buy and equip click handlers later read,
 * so those handlers act on whichever hero the last HeroSelectedUpdate event delivered.
 */
using Chiji;
using Chiji.Game.Data;
using Chiji.Gameplay;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.Util;
using Io.Dranonix.ChijiProtocol.Pb;
using SA.Common.Pattern;
using UnityEngine;
using UnityEngine.UI;

public class ShopDescWidget : UIComponent
{
    /// <summary>
    /// The same path is used to look up the window and to create it, so later calls find the window
    /// already made.
    /// </summary>
    const string windowPath = "Exporter/UI/Lobby/Prefabs/ShopDescPanel";

    /// <summary>
    /// Each member's numeric value is an index into the GameObjectInventory slots, so reordering
    /// members would bind the wrong objects.
    /// </summary>
    enum EWidget
    {
        NameText,
        DescText,
        TouchArea,
        BtnContain,
        BuyBtnSiliver,
        EquipedBtn,
        EquipedText,
        BuyBtnGold,
        SiliverNum,
        GoldNum,
    }

    LocalizationText nameText;
    LocalizationText descText;
    GameObject EquipBtn;//装备按钮
    GameObject buyBtnSiliver;
    GameObject buyBtnGold;
    GameObject EquipedText;//已装备文本
    HeroInfo selectHero;
    GameObject BtnContain;
    Text siliverNum, GoldNum;

    public ShopDescWidget()
    {

    }

    /// <summary>
    /// If the window already exists, the widget already on its GameObject is returned. Otherwise
    /// the window is created, the component is added and Initialize runs once.
    /// </summary>
    public static ShopDescWidget CreateWindow()
    {
        UIWindow uiWindow = UIWindowManager.instance.GetWindow(windowPath, false);
        ShopDescWidget widget;
        if (uiWindow == null)
        {
            uiWindow = UIWindowManager.instance.CreateWindow(windowPath, false);
            widget = uiWindow.gameObject.AddComponent<ShopDescWidget>();
            widget.Initialize(uiWindow);
        }
        else
        {
            widget = uiWindow.gameObject.GetComponent<ShopDescWidget>();
        }
        return widget;
    }

    protected override bool Init()
    {
        var inventory = GetComponent<GameObjectInventory>();
        nameText = inventory.GetComponent<LocalizationText>((int)EWidget.NameText);
        nameText.Initialize(m_window);
        descText = inventory.GetComponent<LocalizationText>((int)EWidget.DescText);
        descText.Initialize(m_window);
        GameObject touchArea = inventory.Get((int) EWidget.TouchArea);

        // Pointer down, drag and up on the touch area together drive the preview rotation in the
        // display camera.
        UIDragEventListener.Get(touchArea).SetEvent(UIEventType.Drag, OnDrag);
        UIDragEventListener.Get(touchArea).SetEvent(UIEventType.PointerDown, OnDown);
        UIDragEventListener.Get(touchArea).SetEvent(UIEventType.PointerUp, OnUp);
        buyBtnSiliver = inventory.Get((int) EWidget.BuyBtnSiliver);
        // The silver and gold buttons share ClickBuy, which tells them apart by the event's
        // widget.
        UIEventListener.Get(buyBtnSiliver).SetEvent(UIEventType.PointerClick, ClickBuy);
        buyBtnGold = inventory.Get((int) EWidget.BuyBtnGold);
        UIEventListener.Get(buyBtnGold).SetEvent(UIEventType.PointerClick, ClickBuy);
        EquipBtn = inventory.Get((int)EWidget.EquipedBtn);
        UIEventListener.Get(EquipBtn).SetEvent(UIEventType.PointerClick, ClickEquipHero);
        EquipedText = inventory.Get((int)EWidget.EquipedText);
        BtnContain = inventory.Get((int)EWidget.BtnContain);
        siliverNum = inventory.GetComponent<Text>((int)EWidget.SiliverNum);
        GoldNum = inventory.GetComponent<Text>((int)EWidget.GoldNum);
        return base.Init();
    }

    /// <summary>
    /// Builds a purchase request for the stored hero. The silver button pays in Cash2RId at the
    /// hero's SiliverNum price, and the gold button pays in Cash1RId at its GoldNum price.
    /// </summary>
    void ClickBuy(UIEvent obj)
    {
        BuyAgentParam param = new BuyAgentParam();
        param.AgentRId = selectHero.GetRid();
        int lackNum = 0;
        if (obj.m_widget.Equals(buyBtnSiliver))
        {
            param.CashRId = StaticDataManager.instance.GetGameConfig().Cash2RId;
            lackNum = selectHero.SiliverNum;
        }
        else
        {
            param.CashRId = StaticDataManager.instance.GetGameConfig().Cash1RId;
            lackNum = selectHero.GoldNum;
        }
        //检查货币
        if (!CashCheckTools.CheckCash(param.CashRId, lackNum)) return;
        Packet packet = Packet.New(8058, param);
        CtiLobbyClient.instance.Send(packet);
        // Set only after the request has been sent.
        TemplateForContainer<HeroContainer, HeroInfo>.GetInstance().IsBuyHeroSet = true;
    }

    void ClickEquipHero(UIEvent obj)
    {
        // The message box does not block the send that follows; the switch request goes out right
        // away.
        MessageBox.Show(19059, 19292);
        SwitchAgentParam param = new SwitchAgentParam();
        param.AgentRId = selectHero.GetRid();
        Packet packet = Packet.New(8059, param);
        CtiLobbyClient.instance.Send(packet);
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<HeroInfo>(EventID.HeroSelectedUpdate, RefressUI);
        EventManager.instance.RegisterListener<bool>(EventID.HeroSkillSetPanel, HeroSkillSetPanel);
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<HeroInfo>(EventID.HeroSelectedUpdate, RefressUI);
        EventManager.instance.RemoveListener<bool>(EventID.HeroSkillSetPanel, HeroSkillSetPanel);
        base.RemoveListener();
    }

    /// <summary>
    /// When true, SetDescprib(0) shows the description and hides the name and the button container,
    /// and the next step shows the buttons again. When false, only the buttons are hidden.
    /// </summary>
    void HeroSkillSetPanel(bool obj)
    {
        if(obj == true)
        {
            SetDescprib(0);
        }
        BtnContain.SetActive(obj);
    }

    /// <summary>
    /// A locked hero with SiliverNum 500 and GoldNum 0 shows only the silver buy button. An
    /// unlocked hero not yet deployed shows the equip button. A deployed hero shows the equipped
    /// text instead.
    /// </summary>
    void RefressUI(HeroInfo selectHero)
    {
        this.selectHero = selectHero;
        EquipBtn.SetActive(!selectHero.isLocked && !selectHero.isGoOn);
        EquipedText.SetActive(selectHero.isGoOn);
        buyBtnSiliver.SetActive(selectHero.isLocked && selectHero.SiliverNum != 0);
        buyBtnGold.SetActive(selectHero.isLocked && selectHero.GoldNum != 0);
        GoldNum.text = selectHero.GoldNum.ToString();
        siliverNum.text = selectHero.SiliverNum.ToString();
        var pm = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        // The preview model is switched to the hero only while the button container is visible.
        if (BtnContain.activeSelf == true)
        {   
            ShopDisplayCamera.SetObj(selectHero.GetRid());
        }
    }

    /// <summary>
    /// A null info hides the name. The description and the buttons are hidden in every case.
    /// </summary>
    public void SetItem(ShopItemInfo info)
    {
        if (info != null)
        {
            nameText.SetActive(true);
            nameText.Id = info.titleId;
        }
        else
        {
            nameText.SetActive(false);
        }
        descText.SetActive(false);
        BtnContain.SetActive(false);
    }

    public void SetDescprib(int ID)
    {
        nameText.SetActive(false);
        descText.SetActive(true);
        descText.Id = ID;
        BtnContain.SetActive(false);
    }

    public void SetAvatar(int rid, bool forward)
    {
        ShopDisplayCamera.SetAvatar(rid, CtiUtility.LocalPlayerGender());
        // True turns the model 180 degrees, otherwise it is set back to 0.
        if (forward)
        {
            ShopDisplayCamera.SetRotate(180);
        }
        else
        {
            ShopDisplayCamera.SetRotate(0);
        }
    }

    public void SetParachute(int bgId, int paId)
    {
        ShopDisplayCamera.SetParachute(bgId, paId);
    }

    void OnDrag(UIEvent e)
    {
        // The drag delta is scaled down by three, so a 30-pixel drag feeds 10 to the camera.
        ShopDisplayCamera.Input(e.m_eventData.delta / 3f);
    }

    void OnDown(UIEvent e)
    {
        ShopDisplayCamera.HandleDown();
    }

    void OnUp(UIEvent e)
    {
        ShopDisplayCamera.HandleUp();
    }

    public override void SetActive(bool isActive)
    {
        // The display camera is switched along with the panel, so the preview only renders while
        // the panel is shown.
        ShopDisplayCamera.SetActive(isActive);
        base.SetActive(isActive);
    }
}
