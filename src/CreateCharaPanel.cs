/*
 * Runs the character-creation panel. It collects a nickname, a sex from two mutually exclusive
 * toggles, and a country from a separate country-selection window, then sends a create-character
 * packet to the lobby client. Init looks up widgets by enum index and binds their clicks, while
 * RegisterListener and RemoveListener add and remove the same widget and EventManager
 * subscriptions as a pair. A send can start from the create button or from the flag-selected
 * event, and both paths check the same cooldown flag and non-empty name. After each send, Update
 * counts the cooldown down before clicks are accepted again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.cache.proxy_model;
using Chiji.Gameplay.Utilities;
using Chiji.Sound;
using Chiji.Network;
public class CreateCharaPanel : UIComponent
{
    private const string windowPath = "Exporter/UI/Login/Prefabs/CreateCharaPanel";
    /// <summary>
    /// Each value is cast to int and used as an index into the prefab's GameObjectInventory, so
    /// reordering these values changes which widget each field is bound to.
    /// </summary>
    private enum EWidget
    {
        MaleToggle,
        FemaleToggle,
        NameInput,
        CreateBtn,
        HelpBtn,
        BtnChooseCountry,
        BtnChoose2,
    }
    /// <summary>
    /// Seconds that must pass after a send before either path can send again.
    /// </summary>
    private const float ClickCoolDown = 5f;
    private MultiToggle maleToggle;
    private MultiToggle femaleToggle;
    private InputField nameInput;
    /// <summary>
    /// The default sex; Init uses it to set the starting state of both toggles.
    /// </summary>
    private ECharactorSex sex = ECharactorSex.Male;
    private bool canClick = true;
    private float curTime = 0;
    private bool hasSelectCountry = false;
    private GameObject BtnCountry;
    private GameObject BtnCountry2;
    /// <summary>
    /// Created lazily on the first country-panel open and reused after that.
    /// </summary>
    SelectCountry selectedCountry;
    Image imgForFlag;
    /// <summary>
    /// Creates the window from windowPath, attaches this component and initializes it before
    /// handing it back.
    /// </summary>
    public static CreateCharaPanel CreateWindow()
    {
        var window = UIWindowManager.instance.CreateWindow(windowPath, false);
        var crp = window.gameObject.AddComponent<CreateCharaPanel>();
        crp.Initialize(window);
        return crp;
    }

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        this.maleToggle = inventory.AddComponent<MultiToggle>((int)EWidget.MaleToggle);
        this.maleToggle.Initialize(this.m_window);
        this.femaleToggle = inventory.AddComponent<MultiToggle>((int)EWidget.FemaleToggle);
        this.femaleToggle.Initialize(this.m_window);
        this.nameInput = inventory.GetComponent<InputField>((int)EWidget.NameInput);
        GameObject gpUIBtn_40 = inventory.Get((int)EWidget.CreateBtn);

        UIEventListener.Get(gpUIBtn_40).SetEvent(UIEventType.PointerClick, OnCreateBtnClicked);

        GameObject gpUIBtn_CountrySelect = inventory.Get((int)EWidget.HelpBtn);
        UIEventListener.Get(gpUIBtn_CountrySelect).SetEvent(UIEventType.PointerClick, EventID.SupportPanel_Opened);

        BtnCountry = inventory.Get((int)EWidget.BtnChooseCountry);
        UIEventListener.Get(BtnCountry).SetEvent(UIEventType.PointerClick, OpenCountrySelectPanel);
        BtnCountry2 = inventory.Get((int)EWidget.BtnChoose2);
        UIEventListener.Get(BtnCountry2).SetEvent(UIEventType.PointerClick, OpenCountrySelectPanel);
        // The toggles are set to match the default sex, so that only the male toggle starts on.
        this.maleToggle.Value = (this.sex == ECharactorSex.Male).ToInt();
        this.femaleToggle.Value = (this.sex == ECharactorSex.Female).ToInt();

        return base.Init();
    }

    protected override void RegisterListener()
    {
        this.nameInput.onValueChanged.AddListener(this.OnInputValueChanged);
        this.maleToggle.RegisterListener(this.OnMaleToggleChanged);
        this.femaleToggle.RegisterListener(this.OnFemaleToggleChanged);
        EventManager.instance.RegisterListener(EventID.CreateCharaPanel_Opened, this.OnOpened);
        EventManager.instance.RegisterListener(EventID.CreateCharaPanel_Closed, this.OnClosed);
        EventManager.instance.RegisterListener<SelectCountry.Country>(EventID.FlagHasSelected, this.FlagHasSelected);
    }

    private void OnInputValueChanged(string str)
    {
        // The assignment below raises onValueChanged again, but the cleaned string has no spaces,
        // so the second call does nothing and the recursion stops.
        if (str.Contains(" "))
        {
            this.nameInput.text = str.Replace(" ", string.Empty);
        }
    }

    protected override void RemoveListener()
    {
        this.nameInput.onValueChanged.RemoveListener(this.OnInputValueChanged);
        this.maleToggle.RemoveListener(this.OnMaleToggleChanged);
        this.femaleToggle.RemoveListener(this.OnFemaleToggleChanged);
        EventManager.instance.RemoveListener(EventID.CreateCharaPanel_Opened, this.OnOpened);
        EventManager.instance.RemoveListener(EventID.CreateCharaPanel_Closed, this.OnClosed);
        EventManager.instance.RemoveListener<SelectCountry.Country>(EventID.FlagHasSelected, this.FlagHasSelected);
    }

    private void OpenCountrySelectPanel(UIEvent e)
    {
        OenCountryPanel();
    }
    private void OenCountryPanel()
    {
        // Only one SelectCountry window is ever created for this panel, and later opens reuse it.
        if (selectedCountry == null)
        {    
            selectedCountry = SelectCountry.CreateWindow();
        }
        EventManager.instance.BroadCast(EventID.CountryFlagOpen);
        selectedCountry.ChangeStateAndInit(SelectCountry.States.Create);
    }

    private void OnOpened()
    {
        this.SetActive(true);
    }

    private void OnClosed()
    {
        this.SetActive(false);
    }

    void FlagHasSelected(SelectCountry.Country country)
    {
        // The country passed in is ignored. FinishInitSet reads the country from selectedCountry,
        // and choosing a flag only sends when a name is filled in and the cooldown has ended.
        if (this.canClick && !string.IsNullOrEmpty(this.nameInput.text))
        {
            FinishInitSet();
        }
    }

    private void OnMaleToggleChanged(int pre, int cur)
    {
        // Only a toggle turning on changes the sex and clears the other toggle. Turning a toggle
        // off directly leaves sex unchanged.
        if (cur.ToBool())
        {
            this.sex = ECharactorSex.Male;
            this.femaleToggle.Value = false.ToInt();
        }
    }

    private void OnFemaleToggleChanged(int pre, int cur)
    {
        if (cur.ToBool())
        {
            this.sex = ECharactorSex.Female;
            this.maleToggle.Value = false.ToInt();
        }
}
    void FinishInitSet()
    {
        // Moves the guide progress forward before the creation request is sent. The nation comes
        // from the reused country window.
        SettingManager.instance.SetEnum(ESettingType.GuideProgress, EGuideProcess.OPEN_DRIVE_PANEL);
        CreateCharacterParam parm = new CreateCharacterParam
        {
            Nickname = this.nameInput.text,
            Gender = AdaptUtility.AdaptSex(this.sex),
            Nation = selectedCountry.GetSelectedCountry().rid,
            Phone = SystemUtility.GetDeviceModel(),
        };
        var packet = Packet.New((ushort)io.dranonix.chiji.fbs.MessageId.CtLoCharecterCreateC, parm);
        CtiLobbyClient.instance.Send(packet, true, null);
        MonoSingleton<CommonUISound>.instance.Play(CommonUISound.E_AUDIO_CLIP_ID.E_OK);

        // Locks both send paths. For example, at 60 frames per second, Update unlocks them after
        // about 300 frames.
        this.canClick = false;
        this.curTime = CreateCharaPanel.ClickCoolDown;
        MonoSingleton<AdjustCtrl>.instance.TrackEvent("ADJUST_EVENT_TOKEN");
        Umeng.Analytics.Event("CreateCharacter");
    }
    private void OnCreateBtnClicked(UIEvent e)
    {
        if (this.canClick && !string.IsNullOrEmpty(this.nameInput.text))
        {
            // When BtnCountry2 is shown, the button sends at once. Otherwise it opens the country
            // panel, and the send follows from FlagHasSelected.
            if (BtnCountry2.activeSelf)
            {
                FinishInitSet();
            }
            else
            {
                OenCountryPanel();
            }
        }
    }

    private void Update()
    {
        if (!this.canClick)
        {
            this.curTime -= Time.deltaTime;
            // The test is strictly below zero, so the lock lasts slightly longer than
            // ClickCoolDown.
            if (this.curTime < 0f)
            {
                this.canClick = true;
            }
        }
    }
}
