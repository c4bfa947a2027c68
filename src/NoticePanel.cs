/*
 * Fetches a server list and an announcement over HTTP from URLs in the game config, with one
 * fallback URL each. It then shows the announcement text and a confirm button that depend on the
 * reported service status. Init starts both requests together through RefreshCDN, and their
 * callbacks may finish in either order, so each one checks what the other has stored
 * (mAnnouncement, mStatus) before writing the text. Update runs a countdown that keeps the refresh
 * button grey until it reaches zero; clicking the button after that repeats both requests. The
 * confirm button compares the server's version triple and either closes the panel or forces a
 * store update.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Gameplay.UI;
using System;
using Chiji.Sound;
using Chiji.Game;
using UnityEngine.Networking;
using Chiji.Update;
using Chiji.Game.Data;

public class NoticePanel : UIComponent
{
    public delegate void OnDataRetrievedCallback(byte[] data);
    public delegate void OnDataErrorCallback(string error);

    private enum E_STATE
    {
        E_INIT = 0,
        E_REQUEST,
        E_IDLE,
    }

    private enum E_REFRESH_STATE
    {
        E_COUNT = 0,
        E_IDLE,
    }

    private enum EWidget
    {
        Text = 0,
        ConfirmBtn,
        RefreshBtn,
        FacebookBtn
    }
    /// <summary>
    /// Countdown length in seconds for the refresh button. It is static, so every instance shares
    /// it.
    /// </summary>
    private static float fTick = 10f;
    private const string windowPath = "Exporter/UI/Lobby/Prefabs/NoticePanel";
    private Text noticeText;

    private Io.Dranonix.ChijiProtocol.Pb.ServiceListDTO mServiceDTO = null;
    private Io.Dranonix.ChijiProtocol.Pb.AnnouncementDTO mAnnouncement = null;
    private Io.Dranonix.ChijiProtocol.Pb.GameServiceStatus mStatus = Io.Dranonix.ChijiProtocol.Pb.GameServiceStatus.Running;

    /// <summary>
    /// Set to E_REQUEST when requests start and to E_IDLE when the login request chain finishes.
    /// </summary>
    E_STATE meUIState;

    /// <summary>
    /// Loads the prefab through UIWindowManager, attaches this component to it and hands the window
    /// to Initialize.
    /// </summary>
    public static NoticePanel CreateWindow()
    {
        UIWindow win = UIWindowManager.instance.CreateWindow(windowPath, false);
        NoticePanel panel = win.gameObject.AddComponent<NoticePanel>();
        panel.Initialize(win);

        return panel;
    }
    public GameObject confirmBtn = null;
    private GameObject refreshBtn = null;
    private GameObject facebookBtn = null;
    private Text refreshText = null;
    private Chiji.UI.UIImage refreshImage = null;
    private E_REFRESH_STATE meRefreshState = E_REFRESH_STATE.E_COUNT;
    /// <summary>
    /// Starts at fTick and the refresh state starts at E_COUNT, so the countdown runs as soon as
    /// the panel opens.
    /// </summary>
    private float fTime = fTick;
    private bool bErrorVersion = false;
    /// <summary>
    /// Cache-busting query string built from the current UTC ticks. It is set once in Init, so
    /// later refreshes reuse the same value.
    /// </summary>
    private string timeStamp = string.Empty;
    private bool bBackupLogin = false;
    protected override bool Init()
    {
        GameObjectInventory cmp = base.GetComponent<GameObjectInventory>();
        // The widgets are looked up by EWidget index, so the enum order must match the order of
        // the prefab's GameObjectInventory.
        noticeText = cmp.GetComponent<Text>((int)EWidget.Text);

        confirmBtn = cmp.Get((int)EWidget.ConfirmBtn);
        // Stays hidden until a parsed server list reports the Running status.
        confirmBtn.SetActive(false);

        refreshBtn = cmp.Get((int)EWidget.RefreshBtn);
        refreshText = refreshBtn.GetComponentInChildren<Text>();
        refreshImage = refreshBtn.transform.Find("Pic").GetComponentInChildren<Chiji.UI.UIImage>();
        SetRefreshBtnEnable(false);

        facebookBtn = cmp.Get((int)EWidget.FacebookBtn);

        UIEventListener.Get(confirmBtn).SetEvent(UIEventType.PointerClick, EventID.NoticePanel_ConfirmBtn_Clicked);
        UIEventListener.Get(refreshBtn).SetEvent(UIEventType.PointerClick, EventID.NoticePanel_RefreshBtn_Clicked);
        UIEventListener.Get(facebookBtn).SetEvent(UIEventType.PointerClick, EventID.NoticePanel_FacebookBtn_Clicked);
        // Must be set before RefreshCDN, because every request URL ends with it.
        timeStamp = "?p=" + System.DateTime.UtcNow.Ticks;
        RefreshCDN();
        return base.Init();
    }

    protected override void RegisterListener()
    {
        Singleton<EventManager>.instance.RegisterListener(EventID.NoticePanel_ConfirmBtn_Clicked, OnConfirmBtnClicked);
        Singleton<EventManager>.instance.RegisterListener(EventID.NoticePanel_RefreshBtn_Clicked, OnRefreshBtnClicked);
        Singleton<EventManager>.instance.RegisterListener(EventID.NoticePanel_FacebookBtn_Clicked, OnFacebookBtnClicked);
    }

    protected override void RemoveListener()
    {
        Singleton<EventManager>.instance.RemoveListener(EventID.NoticePanel_ConfirmBtn_Clicked, OnConfirmBtnClicked);
        Singleton<EventManager>.instance.RemoveListener(EventID.NoticePanel_RefreshBtn_Clicked, OnRefreshBtnClicked);
        Singleton<EventManager>.instance.RemoveListener(EventID.NoticePanel_FacebookBtn_Clicked, OnFacebookBtnClicked);
    }
    void OnConfirmBtnClicked(UIEvent e)
    {
        CommonUISound.instance.Play(CommonUISound.E_AUDIO_CLIP_ID.E_OK);
        // The check fails when no server list has arrived or when its version list does not have
        // exactly three entries.
        if (CheckVersion() == false) 
        {
            bErrorVersion = true;
            // bErrorVersion is set first, because GotoUpdate does nothing without it.
            MessageBox.Show(30001, 30004, EMsgBtnType.Confirm, GotoUpdate);
        }
        else
        {
            SetActive(false); 
        }
    }

    void OnRefreshBtnClicked(UIEvent e)
    {
        // Clicks during the countdown are ignored. A click while idle restarts both requests and
        // resets the countdown to fTick.
        if (meRefreshState == E_REFRESH_STATE.E_IDLE)
        {
            RefreshCDN();
            meRefreshState = E_REFRESH_STATE.E_COUNT;
            noticeText.text = string.Empty;
            SetRefreshBtnEnable(false);
            fTime = fTick;

            CommonUISound.instance.Play(CommonUISound.E_AUDIO_CLIP_ID.E_OK);
        }
    }

    void OnFacebookBtnClicked(UIEvent e)
    {
        Application.OpenURL(SystemUtility.officalSite);
    }
    // Update is called once per frame
    void Update()
    {
        // For example, with fTime at 10 the label counts down through the floored whole seconds, 9
        // toward 0, over about ten seconds. Once fTime drops to 0.001 or below, the state becomes
        // idle and the button turns white.
        if (meRefreshState == E_REFRESH_STATE.E_COUNT)
        {
            if (fTime > 0.001f)
            {
                fTime -= Time.deltaTime;
                refreshText.text = NumericStringManager.instance.GetNumber(Mathf.FloorToInt(fTime));
            }
            else
            {
                meRefreshState = E_REFRESH_STATE.E_IDLE;
                SetRefreshBtnEnable(true);
                refreshText.text = string.Empty;
            }
        }
    }

    private void RefreshCDN()
    {
        // Both requests run as separate coroutines at the same time, so neither waits for the
        // other.
        meUIState = E_STATE.E_REQUEST;
        GetLoginCDNServer();
        GetAnnouncementCDNServer();
    }

    private void GetLoginCDNServer()
    {
        string url = string.Empty;
        url = StaticDataManager.instance.GetGameConfig().LoginUrl;
        bBackupLogin = false;
        // The error chain runs like this: a failure here tries BackuploginUrl, and a failure there
        // ends in OnBackupLoginDataErrorCallback. bBackupLogin records which step is running.
        StartCoroutine(WebRequest(url+timeStamp, OnLoginDataRetrievedCallback, OnFirstLoginDataErrorCallback));
    }

    private void OnLoginDataRetrievedCallback(byte[] data)
    {
        try
        {
            mServiceDTO = Io.Dranonix.ChijiProtocol.Pb.ServiceListDTO.Parser.ParseFrom(data);
        }
        catch(System.Exception)
        {
            // A parse failure follows the same chain as a network failure. On the first URL it
            // moves to the backup; on the backup it shows the final error.
            if (bBackupLogin)
                OnBackupLoginDataErrorCallback("parse pb error! CDN data maybe broken!");
            else
                OnFirstLoginDataErrorCallback("parse pb error! CDN data maybe broken!");
            return;
        }
        mStatus = mServiceDTO.GameStatus;
        // The list is broadcast before the status is checked, so listeners receive it whatever the
        // status is.
        Singleton<EventManager>.instance.BroadCast(EventID.NoticePanel_ServerList_Updated, mServiceDTO);
        // Any status other than Maintain or Running leaves the button and the text as they were.
        if (mStatus == Io.Dranonix.ChijiProtocol.Pb.GameServiceStatus.Maintain)
        {
            confirmBtn.SetActiveSafely(false);
            // The announcement may still be missing here. In that case its own callback writes the
            // text when it arrives.
            if (mAnnouncement != null)
                noticeText.SetTextSafely(mAnnouncement.Maintain);
        }
        else if (mStatus == Io.Dranonix.ChijiProtocol.Pb.GameServiceStatus.Running)
        {
            confirmBtn.SetActiveSafely(true);
            if (mAnnouncement != null)
                noticeText.SetTextSafely(mAnnouncement.Login);
        }
        // Ping checks start only after a server list has parsed successfully.
        StartCoroutine(AutoPing());
        meUIState = E_STATE.E_IDLE;
    }

    private void OnFirstLoginDataErrorCallback(string error)
    {
        Debug.LogWarning("First Login CDN Error: " + error);
        string url = string.Empty;
        url = StaticDataManager.instance.GetGameConfig().BackuploginUrl;
        bBackupLogin = true;
        StartCoroutine(WebRequest(url + timeStamp, OnLoginDataRetrievedCallback, OnBackupLoginDataErrorCallback));
    }

    private void OnBackupLoginDataErrorCallback(string error)
    {
        confirmBtn.SetActiveSafely(false);
        noticeText.SetTextSafely("Network Error Code 401");
        meUIState = E_STATE.E_IDLE;
    }

    private void GetAnnouncementCDNServer()
    {
        string url = string.Empty;
        url = StaticDataManager.instance.GetGameConfig().AnnouncementUrl;
        // The language enum's integer value is appended as a path segment before the timestamp.
        StartCoroutine(WebRequest(url + "/" + (int)GameSettings.instance.Language+timeStamp, OnAnnouceDataRetrievedCallback, OnAnnounceDataErrorCallback));
    }

    private void OnAnnouceDataRetrievedCallback(byte[] data)
    {
        try
        {
            mAnnouncement = Io.Dranonix.ChijiProtocol.Pb.AnnouncementDTO.Parser.ParseFrom(data);
        }
        catch(System.Exception)
        {
            // A parse failure shows an error and does not try the fallback URL.
            noticeText.SetTextSafely("Network Error Code 403.");
            return;
        }
        // If the server list has not arrived yet, mStatus still holds its default Running, so the
        // Login text is shown. A later Maintain list then replaces it.
        if (mStatus == Io.Dranonix.ChijiProtocol.Pb.GameServiceStatus.Maintain)          //伺服器維修Update
        {
            noticeText.SetTextSafely(mAnnouncement.Maintain);
        }
        else if (mStatus == Io.Dranonix.ChijiProtocol.Pb.GameServiceStatus.Running)     //伺服器  正常
        {
            noticeText.SetTextSafely(mAnnouncement.Login);
        }
    }

    private void OnAnnounceDataErrorCallback(string error)
    {
        Debug.LogWarning("First Announce CDN Error: " + error);
        string url = string.Empty;
        url = StaticDataManager.instance.GetGameConfig().AnnouncementUrl;
        // The fallback request uses the fixed segment "/1" instead of the current language.
        StartCoroutine(WebRequest(url + "/1" + timeStamp, OnAnnouceDataRetrievedCallback, OnBackupAnnounceDataErrorCallback));
    }

    private void OnBackupAnnounceDataErrorCallback(string error)
    {
        // With a status other than these two, the failure leaves the text unchanged.
        if (mStatus == Io.Dranonix.ChijiProtocol.Pb.GameServiceStatus.Maintain)
        {
            noticeText.SetTextSafely("Server is maintaining. Please Wait a moment.");
        }
        else if (mStatus == Io.Dranonix.ChijiProtocol.Pb.GameServiceStatus.Running)
        {
            noticeText.SetTextSafely("Network Error Code 402.");
        }
    }

    private IEnumerator AutoPing()
    {
        // Returns null when no server list is stored. In that case the coroutine ends at once.
        CheckPing ping = AutoCheckPing(mServiceDTO);
        if (ping != null)
        {
            // Polls every 0.2 seconds until the checker reports that it has finished. The result
            // is not read here.
            while (!ping.IsEnd())
            {
                yield return new WaitForSeconds(0.2f);
            }
        }
    }

    bool CheckVersion()
    {
        if (mServiceDTO != null)
        {
            if (mServiceDTO.Version.Count == 3)
            {
                // The three version parts are passed in list order to CtiVersion.VersionCompare,
                // and its result decides the check.
                return CtiVersion.instance.VersionCompare(mServiceDTO.Version[0], mServiceDTO.Version[1], mServiceDTO.Version[2]);
            }
        }
        
        return false;
    }

    /// <summary>
    /// Only the colours change: grey when disabled and white when enabled, for both the button and
    /// its child picture. Clicks are gated by meRefreshState, not by this method.
    /// </summary>
    void SetRefreshBtnEnable(bool bEnable)
    {
        if (bEnable == false)
        {
            refreshImage.color = Color.grey;
            refreshBtn.GetComponent<Chiji.UI.UIImage>().color = Color.grey;
        }
        else
        {
            refreshImage.color = Color.white;
            refreshBtn.GetComponent<Chiji.UI.UIImage>().color = Color.white;
        }
    }

    CheckPing AutoCheckPing(Io.Dranonix.ChijiProtocol.Pb.ServiceListDTO dto)
    {
        if (dto == null)
            return null;

        // Every successful server-list parse creates another "checkping" object.
        GameObject obj = new GameObject("checkping");
        CheckPing checkPing = obj.AddComponent<CheckPing>();
        for (int i = 0; i < dto.Zones.Count; ++i)
        {
            string url = dto.Zones[i].LoginAPI;
            // Each zone is registered under its list index together with its LoginAPI URL.
            checkPing.AddPingCtx(i, url);
        }

        checkPing.StartCheckPingEx();

        return checkPing;
    }

    void GotoUpdate()
    {
        if (bErrorVersion)
        {
            // A non-empty GooglePlayAppId is opened directly as a URL. Otherwise the default
            // market link is opened, and the app quits after either one.
            if (string.IsNullOrEmpty(mServiceDTO.GooglePlayAppId) == false)
			{
                Application.OpenURL(mServiceDTO.GooglePlayAppId);
			}
            else
			{
                Application.OpenURL(SystemUtility.googleMarket);
            }
            Application.Quit();
        }
    }


    /// <summary>
    /// Delivers the response body only for HTTP 200. A network error passes request.error to errCb,
    /// and any other status passes "HTTP " plus the code. Either callback may be null, and then it
    /// is skipped.
    /// </summary>
    IEnumerator WebRequest(string url, OnDataRetrievedCallback cb, OnDataErrorCallback errCb)
    {
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            // Suspends the coroutine until the request completes. The using block disposes the
            // request after the callbacks have run.
            yield return request.Send();

            if (request.isError)
            {
                Debug.LogError(request.error);
                if (errCb != null)
                {
                    errCb(request.error);
                }
            }
            else
            {
                if (request.responseCode == 200)
                {
                    var data = request.downloadHandler.data;//byte

                    if (cb != null)
                    {
                        cb(data);
                    }
                }
                else
                {
                    if (errCb != null)
                    {
                        errCb("HTTP " + request.responseCode);
                    }
                }
            }
        }
    }
}
