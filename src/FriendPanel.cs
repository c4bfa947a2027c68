/*
 * Drives a friend window with tabs chosen by toggles under a title group: a list panel shared by
 * the All and Delete tabs, an invitation panel and a search panel. Toggle clicks go to Refress,
 * which keys on the clicked toggle's GameObject name and keeps it in LastToggleName. The All and
 * Delete tabs call SetOperation, which pushes the mode into the shared friend container singleton
 * and the static firop, then refills the list panel. The window opens and closes through broadcast
 * events, and friend or invitation data changes update an empty-state text and a red dot for
 * pending invitations. Handlers use the widgets that SetUIObject looks up, so they rely on it
 * having run.
 */
using UnityEngine;
using UnityEngine.UI;

using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;

using System;
using System.Collections.Generic;
public class FriendPanel : UIBase<FriendPanel>
{
    /// <summary>
    /// Toggles found under the title group; index 0 is the one switched on as the All tab when the
    /// window opens.
    /// </summary>
    private Toggle[] toggleList;
    private FriendAllOrDeleteContainerPanel AllOrDeltePanel;
    private FriendAddContainerPanel AddPanel;
    private FriendSearchPanel SearchPanel;
    private GameObject redPoint;
    /// <summary>
    /// Static, and SetOperation keeps it in step with the mode set on the container's elements.
    /// </summary>
    public static FriendOperation firop=FriendOperation.All;
    private LocalizationText None;
    /// <summary>
    /// Name of the last clicked toggle GameObject. Refress uses it to ignore repeat clicks, and the
    /// data-change handlers use it to choose the empty text. It stays empty until the window is
    /// first opened.
    /// </summary>
    string LastToggleName=string.Empty;
    /// <summary>
    /// Each value is the inventory index passed to Get or AddComponent in SetUIObject.
    /// </summary>
    enum EWidget
    {
        TitleGroup = 0,
        AllOrDelete,
        Add,
        Search,
        UpBtn,
        RedPoint,
        None
    }
    /// <summary>
    /// Builds the child panels, wires each toggle click to Refress and the up button to
    /// CloseFriendPanel, and seeds the red dot from the current invitations. It then shows the All
    /// view and hides the window until FriendPanelOpen arrives.
    /// </summary>
    protected override void SetUIObject()
    {

        AllOrDeltePanel = inventory.AddComponent<FriendAllOrDeleteContainerPanel>((int)EWidget.AllOrDelete);
        AllOrDeltePanel.Initialize(m_window);

        AddPanel = inventory.AddComponent<FriendAddContainerPanel>((int)EWidget.Add);
        AddPanel.Initialize(m_window);

        var titleGroup = inventory.Get((int)EWidget.TitleGroup);
        toggleList = titleGroup.GetComponentsInChildren<Toggle>();
        for (int i = 0; i < toggleList.Length; i++)
        {
            UIEventListener.Get(toggleList[i].gameObject).SetEvent(UIEventType.PointerClick, Refress);
        }

        SearchPanel = inventory.AddComponent<FriendSearchPanel>((int)EWidget.Search);
        SearchPanel.Initialize(m_window);



        GameObject close = inventory.Get((int)EWidget.UpBtn);
        UIEventListener.Get(close).SetEvent(UIEventType.PointerClick, CloseFriendPanel);

        redPoint = inventory.Get((int)EWidget.RedPoint);
        SetRedPoint(TemplateForContainer<FriendContainer,Friend>.GetInstance().GetAddFriendList());

        None = inventory.AddComponent<LocalizationText>((int)EWidget.None);
        None.Initialize(m_window);

        InitPanelFrame();
        // Comes after AllOrDeltePanel and None exist, because SetOperation uses both.
        SetOperation(FriendOperation.All);

        SetActive(false);

        base.SetUIObject();
    }
    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener(EventID.FriendPanelOpen, OpenFriendPanel);
        EventManager.instance.RegisterListener(EventID.FriendPanelClose, ClosePanel);
        
        // InvitationDataChange has two handlers: this one updates the empty text and the one below
        // updates the red dot.
        EventManager.instance.RegisterListener<List<Friend>>(EventID.InvitationDataChange, OnInvitationDataChange);
        EventManager.instance.RegisterListener<List<Friend>>(EventID.FriendDataChange, OnFriendDataChange);
        
        EventManager.instance.RegisterListener<List<Friend>>(EventID.InvitationDataChange, SetRedPoint);

        base.RegisterListener();
    }
    /// <summary>
    /// Resets to the All tab on every open. Setting LastToggleName to "All" makes a later click on
    /// the All toggle count as a repeat, because this method already shows that view.
    /// </summary>
    private void OpenFriendPanel()
    {
        SetActive(true);
        LastToggleName = "All";
        toggleList[0].isOn = true;
        InitPanelFrame();
        SetOperation(FriendOperation.All);

    }
    /// <summary>
    /// Removes the same five registrations, one for each handler added in RegisterListener.
    /// </summary>
    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener(EventID.FriendPanelOpen, OpenFriendPanel);
        EventManager.instance.RemoveListener(EventID.FriendPanelClose, ClosePanel);
        EventManager.instance.RemoveListener<List<Friend>>(EventID.InvitationDataChange, OnInvitationDataChange);
        EventManager.instance.RemoveListener<List<Friend>>(EventID.FriendDataChange, OnFriendDataChange);

        EventManager.instance.RemoveListener<List<Friend>>(EventID.InvitationDataChange, SetRedPoint);

        base.RemoveListener();
    }
    /// <summary>
    /// The dot shows while at least one invitation is pending. The list must not be null.
    /// </summary>
    void SetRedPoint(List<Friend> list)
    {
        if (list.Count > 0)
        {
            redPoint.SetActive(true);
        }
        else {
            redPoint.SetActive(false);
        }
    }
    /// <summary>
    /// 初始化界面UI于对应ListFrame 
    /// </summary>
    void InitPanelFrame()
    {
        AllOrDeltePanel.SetActive(true);
        AddPanel.SetActive(false);
        SearchPanel.SetActive(false);

    }
    /// <summary>
    /// 设置是否显示空显示
    /// </summary>
    void SetNoneSeeAndStrID(List<Friend> friendList)
    {
        // All and Delete share text id 19172 and Add uses 19173. Under Search or any other name
        // the text stays hidden even when the list is empty.
        var see = friendList.Count == 0;
        if (see)
        {
            SetNoneSee(true);
            switch (LastToggleName)
            {
                case "All":
                    None.Id = 19172;
                    break;
                case "Add":
                    None.Id = 19173;
                    break;
                case "Delete":
                    None.Id = 19172;
                    break;
                default:
                    SetNoneSee(false);
                    break;
            }

        }
        else
        {
            SetNoneSee(false);
        }

    }
    /// <summary>
    /// Invitation changes only touch the empty text while the Add tab is shown.
    /// </summary>
    private void OnInvitationDataChange(List<Friend> list)
    {
        if (LastToggleName == "Add")
        {
            SetNoneSeeAndStrID(list);
        }
    }
    /// <summary>
    /// Covers All, Delete, Search and the empty name. For Search and the empty name the text ends
    /// up hidden.
    /// </summary>
    private void OnFriendDataChange(List<Friend> list)
    {
        if (LastToggleName != "Add")
        {
            SetNoneSeeAndStrID(list);
        }
    }
    void SetNoneSee(bool cansee)
    {
        this.None.SetActive(cansee);
    }
    /// <summary>
    /// 设置Toggle按钮操作
    /// </summary>
    void SetOperation(FriendOperation op)
    {
        firop = op;
        TemplateForContainer<FriendContainer, Friend>.GetInstance().SetAllElementOperation(op);
        if (TemplateForContainer<FriendContainer, Friend>.GetInstance().GetAllElementCount()==0)
        {
            SetNoneSee(true);
            None.Id = 19172;
        }
        else
        {
            SetNoneSee(false);
        }
        AllOrDeltePanel.RefressCell(TemplateForContainer<FriendContainer, Friend>.GetInstance().GetAllElement());
    }
    void Refress(UIEvent e)
    {
        
        // A click on the tab already shown does nothing. An unknown name is still stored but
        // changes no panel.
        if(LastToggleName.Equals(e.m_widget.name))
        {
            return;
        }
        LastToggleName = e.m_widget.name;
        switch (LastToggleName)
        {
            case "All":
                InitPanelFrame();
                SetOperation(FriendOperation.All);
                break;
            case "Add":
                AddPanel.SetActive(true);
                // The Add tab's empty text depends on the invitation list, not on the container
                // count.
                if (TemplateForContainer<FriendContainer, Friend>.GetInstance().GetAddFriendList().Count==0)
                {
                    SetNoneSee(true);
                    None.Id = 19173;
                }
                else
                {
                    SetNoneSee(false);
                }
                AllOrDeltePanel.SetActive(false);
                SearchPanel.SetActive(false);
                break;
            case "Search":
                SearchPanel.SetActive(true);
                AllOrDeltePanel.SetActive(false);
                AddPanel.SetActive(false);
                // The Search view never shows the empty text.
                None.SetActive(false);
                break;
            case "Delete":
                InitPanelFrame();
                SetOperation(FriendOperation.Delete);
                break;
            default:
                break;

        }
    }
    private void ClosePanel()
    {
        SetActive(false);
    }
    /// <summary>
    /// The broadcast reaches ClosePanel in this class. FriendRootPanel.isOpen is flipped, not set
    /// to false.
    /// </summary>
    void CloseFriendPanel(UIEvent obj)
    {
        EventManager.instance.BroadCast(EventID.FriendPanelClose);
        FriendRootPanel.isOpen = !FriendRootPanel.isOpen;
           
        
    }
}
