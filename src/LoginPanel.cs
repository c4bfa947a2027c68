/*
 * Login screen that picks a login endpoint and starts the login. Init collects widgets, fills the
 * server grid with the built-in entries, and restores the last saved server id and typed address
 * through UpdateLast. Entries received later through NoticePanel_ServerList_Updated are appended,
 * and the saved selection is applied again. Choosing a cell through LoginPanel_ServerCell_Selected
 * replaces selectServCellInfo and closes the grid. DoLogin stores the URL on LoginModel, saves the
 * server id and hands off to LoginModel for either an SDK or a plain login. When AutoLogin is set,
 * this happens once after a one-second delay.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.Sound;
using Chiji.Update;
using Chiji.Util;
using Io.Dranonix.ChijiProtocol.Pb;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 登录界面：选择服务器并登录
/// </summary>
public class LoginPanel : UIComponent
{
    private const string windowPath = "Exporter/UI/Login/Prefabs/LoginPanel";

    #region window fields added in the inspector

    private UIGridAdapter servGridAdapter;
    private SelectServBtn selectServBtn;
    private InputField ipInput;
    #endregion

    /// <summary>
    /// Static and mutable: OnIpInputChanged writes the typed address into urlStr, and DoLogin
    /// recognizes this entry by reference. It must therefore stay the same object that sits in
    /// staticServInfos.
    /// </summary>
    private static ServerCellInfo customServInfo = new ServerCellInfo(-1, "", "想自己填");
    private static ServerCellInfo fastestServInfo = new ServerCellInfo(-2, "", "最快");
    /// <summary>
    /// Built-in entries use negative ids, so they cannot collide with ids 7 and up that
    /// OnServerListUpdate gives to received zones.
    /// </summary>
    private static readonly ServerCellInfo[] staticServInfos = new ServerCellInfo[]
    {
        fastestServInfo,
        customServInfo,
        new ServerCellInfo(-4, "http://192.168.50.237:19001/api/login", "237"),
        new ServerCellInfo(-5, "http://127.0.0.1:20022/api/login", "自己127"),
        new ServerCellInfo(-6, "http://192.168.50.222:19001/api/login", "lan222"),
        new ServerCellInfo(-7, "http://203.0.113.15:10021/api/login", "香港代理"),
        new ServerCellInfo(-8, "http://203.0.113.21:10021/api/login", "腾讯代理"),
    };

    /// <summary>
    /// Holds the built-in entries first, then any received zones in arrival order; the grid is
    /// refreshed from this list.
    /// </summary>
    private List<ServerCellInfo> servInfoList = new List<ServerCellInfo>();
    /// <summary>
    /// Starts at index 5 of the built-in list and is replaced by UpdateLast when a saved ServerId
    /// matches an entry.
    /// </summary>
    private ServerCellInfo selectServCellInfo = staticServInfos[5];


    /// <summary>
    /// Creates the window (opens the panel)
    /// </summary>
    /// <returns></returns>
    public static LoginPanel CreateWindow()
    {
        UIWindow window = UIWindowManager.instance.CreateWindow(windowPath, false);
        LoginPanel login = window.gameObject.AddComponent<LoginPanel>();
        login.Initialize(window);
        return login;
    }

    private const string loginURLFormat = "http://{0}/api/login";

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();

        servGridAdapter = inventory.GetComponent<UIGridAdapter>((int)EWidget.ServGrid);
        servGridAdapter.Initialize(m_window, typeof(ServerCell));
        selectServBtn = inventory.AddComponent<SelectServBtn>((int)EWidget.SelectServBtn);
        selectServBtn.Initialize(m_window);
        ipInput = inventory.GetComponent<InputField>((int)EWidget.IpInput);
        // The listener is attached before UpdateLast writes the saved address into ipInput.text.
        // Setting text raises onValueChanged, so the saved address also lands in
        // customServInfo.urlStr.
        ipInput.onValueChanged.AddListener(OnIpInputChanged);

        Text versionText = inventory.GetComponent<Text>((int)EWidget.VersionText);
        versionText.text = CtiVersion.instance.GetString();

        // The server button and the address field start hidden.
        selectServBtn.SetActive(false);
        ipInput.gameObject.SetActive(false);

        GameObject startObj = inventory.Get((int)EWidget.StartBtn);
        UIEventListener.Get(startObj).SetEvent(UIEventType.PointerClick, OnStartBtnClick);

        GameObject helpObj = inventory.Get((int)EWidget.HelpBtn);
        UIEventListener.Get(helpObj).SetEvent(UIEventType.PointerClick, EventID.SupportPanel_Opened);

        InitServInfoList();
        UpdateSelectedServ();

        // The waiting panel opens right away. AutoLogin then runs DoLogin(false), the SDK path,
        // after one second.
        if (LoginState.AutoLogin)
        {
            WaitingPanel.TryOpen(WaitingID.Login);
            StartCoroutine(AutoLogin());
        }

        return base.Init();
    }

    /// <summary>
    /// Appends every built-in entry in order, then shows them and restores the saved selection.
    /// </summary>
    private void InitServInfoList()
    {
        for (int i = 0; i < staticServInfos.Length; i++)
        {
            servInfoList.Add(staticServInfos[i]);
        }

        servGridAdapter.Refresh(servInfoList);

        UpdateLast();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener(EventID.LoginPanel_SelectServBtn_Clicked, OnSelectServBtnClicked);
        EventManager.instance.RegisterListener<ServerCellInfo>(EventID.LoginPanel_ServerCell_Selected, OnServerCellClicked);
        EventManager.instance.RegisterListener<ServiceListDTO>(EventID.NoticePanel_ServerList_Updated, OnServerListUpdate);
        // Each subscription here is undone in RemoveListener; the two lists must stay paired.
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)PM.needCreateCharacter].BubbleEventHandler += OnNeedCreateCharactor;
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener(EventID.LoginPanel_SelectServBtn_Clicked, OnSelectServBtnClicked);
        EventManager.instance.RemoveListener<ServerCellInfo>(EventID.LoginPanel_ServerCell_Selected, OnServerCellClicked);
        EventManager.instance.RemoveListener<ServiceListDTO>(EventID.NoticePanel_ServerList_Updated, OnServerListUpdate);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)PM.needCreateCharacter].BubbleEventHandler -= OnNeedCreateCharactor;
    }

    private void OnSelectServBtnClicked(UIEvent e)
    {
        // Toggles the grid: its current active state decides whether it opens or closes.
        ShowServerList(!servGridAdapter.gameObject.activeSelf);
    }
    private void OnServerCellClicked(ServerCellInfo info)
    {
        selectServCellInfo = info;
        ShowServerList(false);
        UpdateSelectedServ();
    }
    private void OnServerListUpdate(ServiceListDTO dto)
    {
        for (int i = 0; i < dto.Zones.Count; i++)
        {
            GameZoneDTO zoneDto = dto.Zones[i];
            // Zone ids are offset by the built-in count. With 7 built-ins, the first zone gets id
            // 7 and the second gets 8. Entries are appended to what the list already holds.
            ServerCellInfo info = new ServerCellInfo(i + staticServInfos.Length, zoneDto.LoginAPI, zoneDto.ZoneName);
            servInfoList.Add(info);
        }
        servGridAdapter.Refresh(servInfoList);

        // Re-applies the saved id, which may now match a newly added zone.
        UpdateLast();
    }
    private void UpdateLast()
    {
        int fastId = SettingManager.instance.GetInt(ESettingType.ServerId);
        ipInput.text = SettingManager.instance.GetString(ESettingType.Ip);

        // There is no break, so if several entries share the saved id the last one wins. If none
        // matches, the current selection is kept.
        for (int i = 0; i < servInfoList.Count; i++)
        {
            if (servInfoList[i].id == fastId)
            {
                selectServCellInfo = servInfoList[i];
            }
        }

        UpdateSelectedServ();
    }
    private void OnNeedCreateCharactor(ProxyModelUpdateEvent bubbleevent)
    {
        // Hides the login screen when the proxy model reports that a character must be created.
        gameObject.SetActive(false);
    }
    private void OnIpInputChanged(string value)
    {
        customServInfo.urlStr = value;
    }
    private void OnStartBtnClick(UIEvent e)
    {
        DoLogin(true);
        CommonUISound.instance.Play(CommonUISound.E_AUDIO_CLIP_ID.E_OK);
    }
    private void DoLogin(bool useUUID)
    {
        if (selectServCellInfo != null)
        {
            string urlStr = selectServCellInfo.urlStr;
            // Reference comparison against the shared static entries. The custom entry stores only
            // the host, so it is wrapped in loginURLFormat, and the typed text is saved as the Ip
            // setting.
            if (selectServCellInfo == customServInfo)
            {
                urlStr = string.Format(loginURLFormat, urlStr);
                SettingManager.instance.SetString(ESettingType.Ip, ipInput.text);
            }
            else if (selectServCellInfo == fastestServInfo)
            {
                urlStr = CheckPing.msFastUrl;
            }

            // Persists the chosen entry's id so UpdateLast reselects it next time.
            SaveInput();

            //使用检测到的最快服务器连接
            urlStr = CheckPing.msFastUrl;

            Debug.Log("Server IP: " + urlStr);
            LoginModel.instance.ServerUrl = urlStr;

            // useUUID is true from the start button. That path tries a saved SDK login from
            // PlayerPrefs and falls back to Login with an empty string. useUUID is false from
            // auto-login, which always calls LoginSDK.
            if (useUUID)
            {
                bool suc = false;
                E_SDK_TYPE type = E_SDK_TYPE.E_NONE;
                string sdkid = string.Empty;
                // SDK details are restored only when the SDK_Login key exists and LoadSDKPref
                // succeeds. LoginState then carries the type and id for LoginSDK.
                if (PlayerPrefs.HasKey("SDK_Login"))
                {
                    suc = CtiUtility.LoadSDKPref(out type, out sdkid);
                    if (suc)
                    {
                        LoginState.SdkType = type;
                        LoginState.SdkID = sdkid;
                    }
                }

                if (suc)
                    LoginModel.instance.LoginSDK();
                else
                    LoginModel.instance.Login(string.Empty);
            }
            else
            {
                LoginModel.instance.LoginSDK();
            }

            // Runs after a login call has been issued, whichever branch was taken.
            MonoSingleton<AdjustCtrl>.instance.SecondDayLogin();
            Chiji.Game.Data.ItemDataManager.instance.Parse ();
        }
        else
        {
            // No selection: a message box is shown and no login is sent.
            MessageBox.Show(19059, 18011, EMsgBtnType.Confirm);
        }
    }

    private IEnumerator AutoLogin()
    {
        // Runs as a coroutine on this component, so it stops if the panel's object is deactivated
        // or destroyed during the one-second wait.
        yield return new WaitForSeconds(1);
        WaitingPanel.TryOpen(WaitingID.Login);
        DoLogin(false);
    }

    public void UpdateSelectedServ()
    {
    }

    /// <summary>
    /// Keeps the arrow on the select button in step with the grid's visibility.
    /// </summary>
    private void ShowServerList(bool isShow)
    {
        servGridAdapter.gameObject.SetActive(isShow);
        selectServBtn.Open = isShow;
    }

    private void SaveInput()
    {
        if (selectServCellInfo != null)
        {
            SettingManager.instance.SetInt(ESettingType.ServerId, selectServCellInfo.id);
            SettingManager.instance.Save();
        }
    }

    private enum EWidget
    {
        SelectServBtn = 0,
        StartBtn,
        ServGrid,
        IpInput,
        HelpBtn,
        VersionText,
    }

    /// <summary>
    /// Nested button that shows the arrows and the chosen server's name. Its click is raised as
    /// LoginPanel_SelectServBtn_Clicked, which LoginPanel handles in OnSelectServBtnClicked.
    /// </summary>
    private class SelectServBtn : UIComponent
    {
        private enum EWidget
        {
            NameText = 0,
            UpArrowObj,
            DownArrowObj,
        }

        private Text nameText;
        private GameObject upArrowObj;
        private GameObject downArrowObj;
        /// <summary>
        /// Write-only: true shows the down arrow and hides the up arrow, and false does the
        /// reverse. ShowServerList passes the grid's visibility here.
        /// </summary>
        public bool Open
        {
            set
            {
                upArrowObj.SetActive(!value);
                downArrowObj.SetActive(value);
            }
        }

        protected override bool Init()
        {
            GameObjectInventory inventory = GetComponent<GameObjectInventory>();
            nameText = inventory.GetComponent<Text>((int)EWidget.NameText);
            upArrowObj = inventory.Get((int)EWidget.UpArrowObj);
            downArrowObj = inventory.Get((int)EWidget.DownArrowObj);
            UIEventListener.Get(gameObject).SetEvent(UIEventType.PointerClick, EventID.LoginPanel_SelectServBtn_Clicked);
            // Starts in the closed arrow state, matching the hidden grid.
            Open = false;

            return base.Init();
        }

        public void SetServerInfo(ServerCellInfo info)
        {
            nameText.text = info.nameStr;
        }
    }
}
