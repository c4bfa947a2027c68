/*
 * Picks a login server by pinging every registered candidate in parallel and keeping the first
 * that answers HTTP 200, or by stopping after a timeout. Candidates come from AddPingCtx. After
 * starting a check, callers poll IsEnd and read the static msFastUrl, while the winner's ping
 * address is stored in the LoginIP setting. All pings are coroutines on this component, so Finish
 * ends the whole race.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Networking;

public class CheckPing : MonoBehaviour 
{
    public enum E_STATE
    {
        E_INIT,
        E_CHECKING,
        E_FINISH,
        E_TIMEOUT
    }

    public E_STATE meState;
    float mfTime;

    private class CheckPingCtx
    {
        public int miIndex;
        public string msUrl;
        /// <summary>
        /// Ping time for this candidate. It stays at 1000 until a successful reply and is reset to
        /// 1000 on a request error.
        /// </summary>
        public float mfTime = 1000;
    }

    public static string msFastUrl;
    List<CheckPingCtx> mPingCtxs = new List<CheckPingCtx>();

    /// <summary>
    /// Seconds of checking that Update allows before it forces a timeout.
    /// </summary>
    float mfTick = 2;

    public bool NeedCheckPing()
    {
        return true;
    }

    string GetLoginIP()
    {
        return Singleton<Chiji.Gameplay.Utilities.SettingManager>.instance.GetString(Chiji.Gameplay.Utilities.ESettingType.LoginIP);
    }

    void SetLoginIP(string ip)
    {
        Singleton<Chiji.Gameplay.Utilities.SettingManager>.instance.SetString(Chiji.Gameplay.Utilities.ESettingType.LoginIP, ip);
    }

    public void AddPingCtx(int index, string url)
    {
        CheckPingCtx ctx = new CheckPingCtx();
        ctx.miIndex = index;
        ctx.msUrl = url;

        mPingCtxs.Add(ctx);
    }

    public void StartCheckPingEx()
    {
        if (NeedCheckPing())
        {
            Debug.Log("Need Check...");
            StartCheckPing();
        }
        else
        {
            Debug.Log("Not Need Check...");

            StartCoroutine(PingSaved(GetLoginIP()));
        }
    }

    public void StartCheckPing()
    {
        meState = E_STATE.E_CHECKING;
        mfTime = 0;
        if (mPingCtxs.Count > 0)
        {
            Debug.LogWarning("Ping Count: " + mPingCtxs.Count);
            // Seeds the result with the first candidate, so msFastUrl has a value even if nothing
            // answers before the timeout.
            msFastUrl = mPingCtxs[0].msUrl;
            for (int i = 0; i < mPingCtxs.Count; ++i)
            {
                StartCoroutine(Ping(mPingCtxs[i]));
            }
        }
        else
        {
            // With no candidates registered, a message box is shown whose confirm action quits the
            // application.
            Chiji.Gameplay.UI.MessageBox.Show(30001, 30002, EMsgBtnType.Confirm, QuitApp);
        }
    }

    private void Update()
    {
        if (meState == E_STATE.E_CHECKING)
        {
            mfTime += Time.deltaTime;
            if(mfTime > mfTick)
            {
                // Finish sets E_FINISH and stops the pings; the state is then overwritten with
                // E_TIMEOUT. IsEnd still reports the end, and callers can tell a timeout apart.
                Finish();
                meState = E_STATE.E_TIMEOUT;
            }
        }
    }

    private IEnumerator Ping(CheckPingCtx ctx)
    {
        // Candidates are login URLs. The ping endpoint is derived by swapping the path, and it is
        // this ping URL that gets saved.
        var url = ctx.msUrl.Replace("/api/login", "/api/ping");
        var www = UnityWebRequest.Get(url);
        Chiji.Util.CtiStopWatch watch = default(Chiji.Util.CtiStopWatch);
        watch.Start();

        yield return www.Send();

        // A non-200 reply that is not an error leaves the candidate untouched and just ends this
        // coroutine.
        if (www.isDone && www.responseCode == 200)
        {
            ctx.mfTime = (float)watch.ElapsedTime() * 0.001f;
            msFastUrl = ctx.msUrl;
            SetLoginIP(url);
            Debug.Log("Fast Url: " + url + " Ping: " + ctx.mfTime.ToString("F3"));

            Finish();
        }
        else if (www.isError)
        {
            Debug.LogWarning("Time out: " + url + " Error: " + www.error);
            ctx.mfTime = 1000f;
        }
        watch.Stop();
    }

    IEnumerator PingSaved(string url)
    {
        var www = new UnityWebRequest(url);
        yield return www.Send();

        if (www.isDone && www.responseCode == 200)
        {
            SetLoginIP(url);
            Debug.Log("Saved Url Ok: " + url);
            // The saved setting holds the ping address, so it is turned back into the login URL
            // before being published.
            url = url.Replace("/api/ping", "/api/login");
            msFastUrl = url;
            Finish();
        }
        else if (www.isError)
        {
            Debug.Log("Saved Url Failed Re Check ping: " + url);
            StartCheckPing();
        }
    }

    void Finish()
    {
        meState = E_STATE.E_FINISH;
        StopAllCoroutines();
    }

    public bool IsEnd()
    {
        return meState == E_STATE.E_FINISH || meState == E_STATE.E_TIMEOUT;
    }

    void QuitApp()
    {
        Application.Quit();
    }

    public void CleanSetting()
    {
        Singleton<Chiji.Gameplay.Utilities.SettingManager>.instance.SetInt(Chiji.Gameplay.Utilities.ESettingType.CheckPingHour, 0);
    }
}
