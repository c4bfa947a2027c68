/*
 * Asks a speed-routing service for a proxy in front of a battle server, then checks whether that
 * proxy is reachable. RequestSpeed posts the battle server address as JSON and stores the parsed
 * reply in mNetSpeedReturnList. It then pings both the battle server directly and the proxy on its
 * mapped port. State records progress, and SpeedValid becomes true only when the proxy ping
 * returns HTTP 200. GetSpeedServerIP and GetPort read from the first server entry of the stored
 * reply.
 */
using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class NetSpeedCtrl : MonoSingleton<NetSpeedCtrl> 
{
    public class NetSpeedCtx
    {
        public string game_id = string.Empty;
        public string server = string.Empty;
    }

    /// <summary>
    /// One port mapping from the reply: GetPort matches on source and hands back proxy, the port
    /// then pinged on the speed server in place of the battle server's port.
    /// </summary>
    public class NetSpeedPortCtx
    {
        public int proxy
        {
            get;
            set;
        }

        public int source
        {
            get;
            set;
        }
    }

    public class NetSpeedReturnCtx
    {
        public string ip
        {
            get;
            set;
        }
        public List<NetSpeedPortCtx> ports
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Property names mirror the reply's JSON keys, which LitJson's JsonMapper matches by name when
    /// it fills these objects.
    /// </summary>
    public class NetSpeedReturnCtxList
    {
        public List<NetSpeedReturnCtx> server
        {
            get;
            set;
        }
    }

    public NetSpeedReturnCtxList mNetSpeedReturnList = new NetSpeedReturnCtxList();

    public enum E_STATE
    {
        E_INIT,
        E_QUERY,
        E_FINISH_QUERY,
        E_CHECK_PING,
        E_FINISH,
        E_FAILED,
    }

    private static readonly string mcsurl = "http://{0}:10022/api/ping";
    private static readonly string mcsspeedurl = "http://{0}:{1}/api/ping";

    string url = "http://netspeed.example:82/lbg";
    string battleServerIP = string.Empty;

	public E_STATE State {
        get;
        set;
    }
    public bool SpeedValid
    {
        get;
        set;
    }


    public string GetSpeedServerIP()
    {
        string ip = string.Empty;
        // State is compared by declaration order, so E_FINISH_QUERY and every later state,
        // including E_FAILED, pass this check.
        if (State >= E_STATE.E_FINISH_QUERY)
        {
            if (mNetSpeedReturnList != null && mNetSpeedReturnList.server != null && mNetSpeedReturnList.server.Count > 0)
            {
                ip = mNetSpeedReturnList.server[0].ip;
            }
        }

        return ip;
    }

    /// <summary>
    /// Example: if the first server lists a pair with source 10022 and proxy 20000, GetPort(10022)
    /// returns 20000. With no matching pair, or before a reply, it returns 0.
    /// </summary>
    public int GetPort(int source)
    {
        int port = 0;

        if (State >= E_STATE.E_FINISH_QUERY)
        {
            if (mNetSpeedReturnList != null && mNetSpeedReturnList.server != null && mNetSpeedReturnList.server.Count > 0)
            {
                int len = mNetSpeedReturnList.server[0].ports.Count;
                for (int i = 0; i < len; ++i)
                {
                    if (mNetSpeedReturnList.server[0].ports[i].source == source)
                    {
                        port = mNetSpeedReturnList.server[0].ports[i].proxy;
                        break;
                    }
                }
                
            }
        }

        return port;
    }

    public void RequestSpeed(string ip)
    {
        if (string.IsNullOrEmpty(ip)) return;

        StartCoroutine(RequestSpeedInternal(ip));
    }

    IEnumerator RequestSpeedInternal(string ip)
    {
        State = E_STATE.E_QUERY;
        this.battleServerIP = ip;
        string json = Form(this.battleServerIP);
        Debug.Log("json: " + json);

        byte[] myData = System.Text.Encoding.UTF8.GetBytes(json);

        UnityWebRequest request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST);
        request.uploadHandler = new UploadHandlerRaw((byte[])myData);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.Send();
        if (request.responseCode == 200)
        {
            string text = request.downloadHandler.text;
            Debug.Log(text);

            // The whole reply replaces the previous list, so later lookups use the newest query.
            mNetSpeedReturnList = JsonMapper.ToObject<NetSpeedReturnCtxList>(text);
            State = E_STATE.E_FINISH_QUERY;

            ValidSpeedNetIP();
        }
        else
        {
            // A non-200 reply without a transport error fails silently, apart from the state
            // change.
            if (request.isError)
                Debug.LogError("Ping Server error: " + request.error);

            State = E_STATE.E_FAILED;
        }
    }

    string Form(string ip)
    {
        NetSpeedCtx sp = new NetSpeedCtx();

        sp.game_id = "YOUR_GAME_ID";
        sp.server = ip;

        string json = JsonUtility.ToJson(sp);

        return json;
    }

    void ValidSpeedNetIP()
    {
        string url = string.Format(mcsurl, battleServerIP);

        // Port 0 means the reply has no mapping for the battle server's port, so no pings start
        // and State stays at E_FINISH_QUERY.
        int port = GetPort(10022);
        if (port == 0)
            return;

        string speedurl = string.Format(mcsspeedurl, mNetSpeedReturnList.server[0].ip, port.ToString());

        // Both pings run at once. Only the proxy's success changes state; the direct ping just
        // logs an error if it fails.
        StartCoroutine(PingServer(url, false));
        StartCoroutine(PingServer(speedurl, true));
    }

    IEnumerator PingServer(string url, bool bSpeedUrl)
    {
        var request = UnityWebRequest.Get(url);

        yield return request.Send();

        if (request.isError)
        {
            Debug.LogError("Ping Server error: " + request.error);
            yield return 1;
        }
        else if (request.isDone && request.responseCode == 200 && bSpeedUrl)
        {
            State = E_STATE.E_FINISH;
            SpeedValid = true;

            // Also stops the direct ping, because it runs among this component's coroutines.
            StopAllCoroutines();
            Debug.Log("Use speed net!!");
        }
    }
}
