/*
 * Drives the lobby profile panel: it shows the player's gender icon, nickname and UID, and lets
 * the player bind, unbind or switch Facebook and Google accounts. SetUIObject looks up child
 * widgets once, wires click handlers and draws the first state; Open later redraws and signs both
 * SDKs out. Bind and switch clicks hand a callback to the shared SDK controller and then start a
 * login; a successful result is sent on with RechargeUtil.SendBindSDK. The reply updates the
 * player model, which raises the two bind events that UpdateBtnUI listens for. Every displayed
 * value is read fresh from the player model, so the panel keeps no copy of account state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Sound;
using Chiji.Network;
using Chiji.cache.proxy_model;

public class LobbyPersonInfo : UIBase<LobbyPersonInfo>
{
    GameObject male;
    GameObject female;
    Image BG;
    Text playerName;
    Text playerID;
    Sprite sp_bind;
    /// <summary>
    /// Sprite for the Google button when it is not bound, captured from the button's starting
    /// sprite; its partner sp_unbind comes from an optional "unbind" child and stays null if that
    /// child is absent.
    /// </summary>
    Sprite sp_unbind;

    Image Facebook;
    Image Google;

    LocalizationText fb_op;
    LocalizationText google_op;
    LocalizationText fb_status;
    LocalizationText google_status;

    GameObject SwitchPanel;

    /// <summary>
    /// Badge that sits outside this panel, under the parent's top-left head; UpdateBtnUI shows it
    /// while neither account is bound.
    /// </summary>
    Transform Redpoint;



    /// <summary>
    /// Resolves widgets by path relative to this panel. The switch dialog starts hidden. sp_bind
    /// must be read from Google before UpdateBtnUI runs, because UpdateBtnUI overwrites
    /// Google.sprite. Only "unbind", "SwitchDlg/BG_1" and "SwitchDlg/Close" are null-checked; the
    /// other paths are expected to exist.
    /// </summary>
    protected override void SetUIObject()
    {
        BG = FindChildComponent<Image>(gameObject, "BG_1");
        SwitchPanel = FindChild(gameObject, "SwitchDlg");

        male = FindChild(gameObject, "Head/MaleIcon");
        female = FindChild(gameObject, "Head/FemaleIcon");
        SwitchPanel.SetActiveSafely(false);
       
        playerName = FindChildComponent<Text>(gameObject, "Head/NameText");
        playerID = FindChildComponent<Text>(gameObject, "Head/IDText");

        fb_op = FindChildComponent<LocalizationText>(gameObject, "Facebook/BindImage/Text");
        google_op = FindChildComponent<LocalizationText>(gameObject, "Google/BindImage/Text");

        fb_status = FindChildComponent<LocalizationText>(gameObject, "Facebook/BindImage/Info/Text");
        google_status = FindChildComponent<LocalizationText>(gameObject, "Google/BindImage/Info/Text");

        Image img_unbind = FindChildComponent<Image>(gameObject, "unbind");
        if(null != img_unbind)
        {
            sp_unbind = img_unbind.sprite;
        }

        Facebook = FindChildComponent<Image>(gameObject, "Facebook/BindImage");
        Google = FindChildComponent<Image>(gameObject, "Google/BindImage");
        sp_bind = Google.sprite;
        Redpoint = gameObject.transform.parent.Find("Top/TopLeft/Head/redPoint");

        BG.gameObject.Get().SetEvent(Chiji.Gameplay.UI.UIEventType.PointerClick, new Action<UIEvent>(OnClickBG));

        FindChild(gameObject, "Facebook").Get().SetEvent(Chiji.Gameplay.UI.UIEventType.PointerClick, new Action<UIEvent>(OnFaceBookClick));
        FindChild(gameObject, "Google").Get().SetEvent(Chiji.Gameplay.UI.UIEventType.PointerClick, new Action<UIEvent>(OnGoogleClick));
        FindChild(gameObject, "SwitchDlg/Google").Get().SetEvent(Chiji.Gameplay.UI.UIEventType.PointerClick, new Action<UIEvent>(OnSwitchGoogle));
        FindChild(gameObject, "SwitchDlg/Facebook").Get().SetEvent(Chiji.Gameplay.UI.UIEventType.PointerClick, new Action<UIEvent>(OnSwitchFaceBook));

        FindChild(gameObject, "SwitchAccount").Get().SetEvent(Chiji.Gameplay.UI.UIEventType.PointerClick, new Action<UIEvent>(OnSwitchBtn));

        GameObject sbg = FindChild(gameObject, "SwitchDlg/BG_1");
        if (null != sbg)
        {
            sbg.Get().SetEvent(Chiji.Gameplay.UI.UIEventType.PointerClick, new Action<UIEvent>(OnSwitchBG));
        }

        // The Close button and the dialog background share OnSwitchBG, so either one dismisses the
        // switch dialog.
        GameObject close = FindChild(gameObject, "SwitchDlg/Close");
        if(null != close)
        {
            close.Get().SetEvent(Chiji.Gameplay.UI.UIEventType.PointerClick, new Action<UIEvent>(OnSwitchBG));
        }

        UpdatePlayerInfo();
        UpdateBtnUI();

        base.SetUIObject();
    }

    /// <summary>
    /// Redraws from the current model and then signs out of both SDKs. Any later bind or switch
    /// therefore starts a fresh login instead of reusing an earlier SDK session.
    /// </summary>
    public void Open()
    {
        UpdatePlayerInfo();
        UpdateBtnUI();
        MonoSingleton<FacebookCtrl>.instance.Logout();
        GoogleCtrl.instance.SignOut();
    }


    /// <summary>
    /// Both handlers redraw the buttons whenever the model reports a bind change. RemoveListener
    /// must detach exactly these two handlers under the same keys.
    /// </summary>
    protected override void RegisterListener()
    {
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20047].BubbleEventHandler += OnFaceBookBindUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20048].BubbleEventHandler += OnGoogleBindUpdate;
    }

    protected override void RemoveListener()
    {
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20047].BubbleEventHandler -= OnFaceBookBindUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20048].BubbleEventHandler -= OnGoogleBindUpdate;
    }

    /// <summary>
    /// Chooses one of two Id pairs for each account's operation and status labels, based on the
    /// model flags. Only the Google image swaps sprite; the Facebook side changes only its texts.
    /// bindSuccess is true if at least one account is bound, so the red point stays visible only
    /// while both flags are false.
    /// </summary>
    private void UpdateBtnUI()
    {
        Debug.LogWarning(" ZZZZZ UpdateBtnUI facebookBind :" + Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().facebookBind + " googleBind :" + Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().googleBind);
        bool bindSuccess = false;
        if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().facebookBind)
        {
            fb_op.Id = 19198;
            fb_status.Id = 19196;
            bindSuccess = true;
        }
        else
        {
            fb_op.Id = 19197;
            fb_status.Id = 19195;
        }

        if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().googleBind)
        {
            Google.sprite = sp_unbind;
            google_op.Id = 19200;
            google_status.Id = 19196;
            bindSuccess = true;
        }
        else
        {
            Google.sprite = sp_bind;
            google_op.Id = 19199;
            google_status.Id = 19195;
        }
        if(null != Redpoint)
        {
            Redpoint.gameObject.SetActiveSafely(!bindSuccess);
        }
    }


    public void UpdatePlayerInfo()
    {
        // Gender 0 shows the male icon; any other value shows the female icon.
        bool isMale = (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().gender == 0);
        if (isMale)
        {
            male.SetActive(true);
            female.SetActive(false);
        }
        else  
        {
            male.SetActive( false );
            female.SetActive( true );
        }
        
        playerName.text = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().nickname;
        playerID.text = "UID :" + Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().uid;
    }

    /// <summary>
    /// Turns on the default GLog channel so that the GLog.Red line prints. It then logs the flag
    /// and redraws both buttons, because UpdateBtnUI re-reads both flags.
    /// </summary>
    private void OnFaceBookBindUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        GLog.EnableChannel(GLogChannel.GLC_Default, true);
        bool bind = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().facebookBind;
        GLog.Red(" OnFaceBookBindUpdate OnFaceBookBindUpdate !!! bind:" + bind);
        Debug.LogWarning(" OnFaceBookBindUpdate sdk bind:" + bind);
        UpdateBtnUI();
    }

    private void OnGoogleBindUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        GLog.EnableChannel(GLogChannel.GLC_Default, true);
        bool bind = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().googleBind;
        GLog.Red(" OnGoogleBindUpdate OnGoogleBindUpdate !!! bind:" + bind);
        Debug.LogWarning(" OnGoogleBindUpdate sdk bind:" + bind);
        UpdateBtnUI();
    }

    /// <summary>
    /// Closing the panel broadcasts the current team-mate list, hides this object and re-enables
    /// the character show camera that the panel sat over.
    /// </summary>
    private void OnClickBG(Chiji.Gameplay.UI.UIEvent e)
    {
        Singleton<EventManager>.instance.BroadCast<List<TeamPlayer>>(EventID.TeamMateChange, TemplateForContainer<TeamMateContainer, TeamPlayer>.GetInstance().GetAllElement());
        gameObject.SetActive(false);        
        ShowCharacter.EnableUIShowCamera(true);
        MonoSingleton<CommonUISound>.instance.Play(CommonUISound.E_AUDIO_CLIP_ID.E_OK);
    }

    private void OnSwitchBG(Chiji.Gameplay.UI.UIEvent e)
    {
        SwitchPanel.SetActiveSafely(false);     
    }

    /// <summary>
    /// Opens the account-choice dialog and logs out of both SDKs first, so the next login prompts
    /// for an account.
    /// </summary>
    private void OnSwitchBtn(Chiji.Gameplay.UI.UIEvent e)
    {
        SwitchPanel.SetActiveSafely(true); 
        MonoSingleton<FacebookCtrl>.instance.Logout();
        GoogleCtrl.instance.SignOut();
    }

    /// <summary>
    /// Hides the dialog, logs out, and sets loginCB before calling Login. The controller holds a
    /// single callback, so the most recently assigned one receives the result; here that routes it
    /// to switch handling instead of binding.
    /// </summary>
    private void OnSwitchFaceBook(Chiji.Gameplay.UI.UIEvent e)
    {
        SwitchPanel.SetActiveSafely(false);  
        MonoSingleton<FacebookCtrl>.instance.Logout();
        MonoSingleton<FacebookCtrl>.instance.loginCB = FaceBookCB_Login;
        MonoSingleton<FacebookCtrl>.instance.Login();
    }


    /// <summary>
    /// Same order as the Facebook switch: set the callback first so that GoogleCB_Login, not a bind
    /// callback, receives the sign-in result.
    /// </summary>
    private void OnSwitchGoogle(Chiji.Gameplay.UI.UIEvent e)
    {
        SwitchPanel.SetActiveSafely(false);
        GoogleCtrl.instance.loginCB = GoogleCB_Login;
        GoogleCtrl.instance.SignIn(false);
    }

    /// <summary>
    /// When Facebook is unbound this starts a login that ends in FaceBookCB_Bind. When it is bound,
    /// a confirm box calls FaceBookCB_UnBind only if the player confirms.
    /// </summary>
    private void OnFaceBookClick(Chiji.Gameplay.UI.UIEvent e)
    {
        Singleton<EventManager>.instance.BroadCast(EventID.EVT_BIND_SDK_ACCOUNT);
        Debug.LogWarning("FB CLick:" + Time.frameCount);
        if (!Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().facebookBind)
        {
            MonoSingleton<FacebookCtrl>.instance.loginCB = FaceBookCB_Bind;
            MonoSingleton<FacebookCtrl>.instance.Login();
        }
        else
        {
            MessageBox.Show(19059, 19201, EMsgBtnType.Confirm, FaceBookCB_UnBind, EMsgBtnType.Cancel);
        }        
        MonoSingleton<CommonUISound>.instance.Play(CommonUISound.E_AUDIO_CLIP_ID.E_OK);
    }

    /// <summary>
    /// Mirrors the Facebook click, except that the unbind branch signs out of Google before asking
    /// for confirmation.
    /// </summary>
    private void OnGoogleClick(Chiji.Gameplay.UI.UIEvent e)
    {
        Debug.LogWarning("Google CLick :" + Time.frameCount);
        Singleton<EventManager>.instance.BroadCast(EventID.EVT_BIND_SDK_ACCOUNT);
        if (!Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().googleBind)
        {
            GoogleCtrl.instance.loginCB = GoogleCB_Bind;
            GoogleCtrl.instance.SignIn(false);
        }
        else
        {
            GoogleCtrl.instance.SignOut();
            MessageBox.Show(19059, 19201, EMsgBtnType.Confirm, GoogleCB_UnBind, EMsgBtnType.Cancel);
        }
        MonoSingleton<CommonUISound>.instance.Play(CommonUISound.E_AUDIO_CLIP_ID.E_OK);
    }

    /// <summary>
    /// A failed or cancelled login only logs; only a successful one sends a bind request carrying
    /// the SDK id.
    /// </summary>
    private void FaceBookCB_Bind(bool result, string id)
    {
        Debug.LogWarning("FaceBookCB_Bind result:" + result + " id:" + id);
        if (result)
        {
            RechargeUtil.SendBindSDK(string.Empty, id, E_SDK_TYPE.E_FACEBOOK, E_BIND_OP.E_BIND);
        }
    }

    /// <summary>
    /// Unbinding sends empty strings for both string arguments; the SDK type alone identifies which
    /// account to drop.
    /// </summary>
    private void FaceBookCB_UnBind()
    {
        RechargeUtil.SendBindSDK(string.Empty, string.Empty, E_SDK_TYPE.E_FACEBOOK, E_BIND_OP.E_UNBIND);
    }

    /// <summary>
    /// On success, asks to switch to the account behind this Facebook id; on failure nothing is
    /// sent and the current account stays.
    /// </summary>
    private void FaceBookCB_Login(bool result, string id)
    {
        Debug.LogWarning("FaceBookCB_Login result:" + result + " id:" + id);
        if(result)
        {
            RechargeUtil.SendBindSDK("no", id, E_SDK_TYPE.E_FACEBOOK, E_BIND_OP.E_SWITCH);
        }
    }

    private void GoogleCB_Bind(bool result, string id)
    {
        Debug.LogWarning("GoogleCB_Bind result:" + result + " id:" + id);
        if (result)
        {
            RechargeUtil.SendBindSDK(string.Empty, id, E_SDK_TYPE.E_GOOGLE, E_BIND_OP.E_BIND);
        }
    }

    private void GoogleCB_UnBind()
    {
        RechargeUtil.SendBindSDK(string.Empty, string.Empty, E_SDK_TYPE.E_GOOGLE, E_BIND_OP.E_UNBIND);
    }

    /// <summary>
    /// Google counterpart of the Facebook switch callback; on failure it only logs.
    /// </summary>
    private void GoogleCB_Login(bool result, string id)
    {
        Debug.LogWarning("GoogleCB_Login result:" + result + " id:" + id);
        if (result)
        {
            RechargeUtil.SendBindSDK(string.Empty, id, E_SDK_TYPE.E_GOOGLE, E_BIND_OP.E_SWITCH);
        }
    }
}
