/*
 * Country-flag picker window. Init builds the country list from static data sorted by priority,
 * preselects the first entry, wires the buttons and hides the window until the CountryFlagOpen
 * event shows it. Clicking a flag cell updates the preview image and the selection. Confirming
 * either broadcasts the choice in create mode or sends a nation-change packet to the lobby server
 * in change mode. Every exit path goes through SetReturn.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Data;
using Chiji.Sound;

public class SelectCountry : UIComponent
{
    private static Dictionary<int, Sprite> countrySprite = new Dictionary<int, Sprite>();
    public class Country
    {
        public int rid;
        public int priority;
        public Sprite sprite;
        public bool seleted;
    }

    enum EWidget
    {
        NoFlag,
        FlagList,
        BtnSelect,
        BtnSelectChange,
        BtnCancel,
    }
    private const string windowPath = "Exporter/UI/Lobby/Prefabs/ChooseCountry";

    private Image NoFalg;
    private UIGridAdapter FlagList;
    private GameObject BtnSelect;
    private GameObject BtnSelectChange;
    private GameObject BtnCancel;
    private List<Country> countryList;
    private Country selectCountry;

    /// <summary>
    /// Creates the window from windowPath and attaches this component to it at runtime.
    /// </summary>
    public static SelectCountry CreateWindow()
    {
        var window = UIWindowManager.instance.CreateWindow(windowPath);
        var cmp = window.gameObject.AddComponent<SelectCountry>();
        cmp.Initialize(window);
        return cmp;
    }

    public enum States
    {
        Create,
        Change
    }

    protected override bool Init()
    {
        var ui = GetComponent<GameObjectInventory>();
        NoFalg = ui.GetComponent<Image>((int)EWidget.NoFlag);
        FlagList = ui.GetComponent<UIGridAdapter>((int)EWidget.FlagList);
        FlagList.Initialize(m_window, typeof(FlagCell));
        CreatCountryList();
        // The default selection is the lowest priority value. An empty country map would make this
        // index throw.
        selectCountry = countryList[0];
        BtnSelect = ui.Get((int)EWidget.BtnSelect);
        BtnSelectChange = ui.Get((int)EWidget.BtnSelectChange);
        BtnCancel = ui.Get((int)EWidget.BtnCancel);

        UIEventListener.Get(BtnSelect).SetEvent(UIEventType.PointerClick, ClickOK);
        UIEventListener.Get(BtnSelectChange).SetEvent(UIEventType.PointerClick, ClickOKChange);
        UIEventListener.Get(BtnCancel).SetEvent(UIEventType.PointerClick, ClickCanel);        
        NoFalg.sprite = selectCountry.sprite;       
        UpdateView();
        SetActive(false);        
        return base.Init();
    }


    /// <summary>
    /// Clears every seleted flag and marks only the current selection before handing the list to
    /// the grid.
    /// </summary>
    private void UpdateView()
    {
        SetAllCountryNotSeleted();
        selectCountry.seleted = true;
        FlagList.Refresh(countryList);
    }

    public Country GetSelectedCountry()
    {
        return selectCountry;
    }

    public void SetAllCountryNotSeleted()
    {
        for (int i = 0; i < countryList.Count; i++)
        {
            countryList[i].seleted = false;
        }
    }

    private void CreatCountryList()
    {
        countryList = new List<Country>();
        foreach (int rid in StaticDataManager.GetInstance().GetCountryMap().Keys)
        {
            io.dranonix.chiji.fbs.Country country = StaticDataManager.GetInstance().GetCountryMap()[rid];
            Country c = new Country();
            c.rid = country.Rid;            
            c.priority = country.Priority;
            c.sprite = UISpriteUtility.GetNationSprite(c.rid);
            countryList.Add(c);
        }
        // Sorts by ascending priority. List.Sort is not stable, so countries with equal priority
        // may come in any order.
        countryList.Sort((c1, c2) => { return c1.priority.CompareTo(c2.priority); });
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<FlagCell>(EventID.SelectFlag, OnFalgCellSeleceted);
        EventManager.instance.RegisterListener(EventID.CountryFlagOpen, CountryOpenPanel);
    }
    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<FlagCell>(EventID.SelectFlag, OnFalgCellSeleceted);
        EventManager.instance.RemoveListener(EventID.CountryFlagOpen, CountryOpenPanel);
    }

    /// <summary>
    /// PanelType is set only when opening from hidden, so a repeat open event on a visible window
    /// leaves it unchanged.
    /// </summary>
    void CountryOpenPanel()
    {
        if (gameObject.activeSelf == false)
        {
            PanelType = PanelType.Country;
        }
        SetActive(true);
    }

    /// <summary>
    /// The preview copies the clicked cell's sprite, and the selection becomes the cell's country.
    /// </summary>
    private void OnFalgCellSeleceted(FlagCell flag)
    {
        NoFalg.sprite = flag.img.sprite;
        selectCountry = flag.country;
        UpdateView();
    }

    /// <summary>
    /// In create mode, hands the chosen Country to FlagHasSelected listeners and closes.
    /// </summary>
    private void ClickOK(UIEvent e)
    {        
        EventManager.instance.BroadCast<Country>(EventID.FlagHasSelected, selectCountry);
        SetReturn();
    }

    /// <summary>
    /// Sends the selected rid as the new nation, plays the confirm sound and closes. No local state
    /// changes here.
    /// </summary>
    private void ClickOKChange(UIEvent e)
    {
        Io.Dranonix.ChijiProtocol.Pb.ChangeNationParam p = new Io.Dranonix.ChijiProtocol.Pb.ChangeNationParam();
        p.Nation = selectCountry.rid;
        Chiji.Network.Packet pac = Chiji.Network.Packet.New((ushort)8015, p);
        Chiji.Network.CtiLobbyClient.instance.Send(pac);
        CommonUISound.instance.Play(CommonUISound.E_AUDIO_CLIP_ID.E_OK);
        SetReturn();
    }

    /// <summary>
    /// Returns through ReturnPanelContainer before hiding this window.
    /// </summary>
    void SetReturn()
    {
        ReturnPanelContainer.GetInstance().Return();
        SetActive(false);
    }

    private void ClickCanel(UIEvent e)
    {
        SetReturn();
    }

    /// <summary>
    /// Needs Init to have run, since it uses the button objects found there. Create shows only the
    /// select button, so there is no cancel. Change shows the change and cancel buttons.
    /// </summary>
    public void ChangeStateAndInit(States state)
    {
        switch (state)
        {
            case States.Create:
                BtnSelect.SetActive(true);
                BtnSelectChange.SetActive(false);
                BtnCancel.SetActive(false);                
                break;
            case States.Change:
                BtnSelectChange.SetActive(true);
                BtnCancel.SetActive(true);
                BtnSelect.SetActive(false);                
                break;
            default:
                break;
        }
    }
}
