/*
 * Runs the daily sign-in window: seven reward cells, a sign button and a countdown to the next
 * sign-in. TryCreateWindow opens or reuses the window. SetActive(true) refreshes all widgets from
 * the player model's refresh time and sign record. Sign requests from the button or a lit cell
 * send a packet and hide the panel. The proxy update handlers then redraw the widgets. Update
 * counts leftSeconds down each frame and redraws the widgets once it drops below zero.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Chiji.Gameplay.UI;
using Chiji.Network;
using System;
using io.dranonix.chiji.fbs;
using UnityEngine.Networking;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Data;

public class SignPanel : UIComponent
{
	/// <summary>
	/// Static, so it stays set for the rest of the process once the window has been created.
	/// </summary>
	public static bool HasOpened = false;	
    public const string windowPath = "Exporter/UI/Lobby/Prefabs/SignPanel";
    private const int CellCount = 7;
    private enum EWidget
	{
		SignBtn = 0,
		GridRoot,
		TimeText,
		HourText,
		ReturnBtn,
		Dialog
	}
	private Button signBtn;    
	private Text hourText;
	private Text timeText;
	private float leftSeconds;
	/// <summary>
	/// Last whole second drawn, so the texts are only rewritten when the shown value changes.
	/// </summary>
	private int lastSeconds;
    private SignRewardCell[] cells = new SignRewardCell[CellCount];
    private SignRewardInfo[] infos = new SignRewardInfo[CellCount];

    public static void TryCreateWindow(bool bForce = false)
    {
        // Unless forced, the window opens automatically at most once, and only when signing is
        // already available.
        if (!bForce)
        {
            if (HasOpened)
            {
                return;
            }
            if (GetLeftSeconds() > 0)
            {
                return;
            }
        }
        UIWindow win = UIWindowManager.instance.GetWindow(windowPath);
        SignPanel panel = null;
        if (win == null)
        {
            win = UIWindowManager.instance.CreateWindow(windowPath);
            win.SetCamera(UIWindowManager.instance.m_uiImmortalCamera);
            panel = win.gameObject.AddComponent<SignPanel>();
            panel.Initialize(win);
            // Set only when a new window is built; reusing an existing window leaves the flag
            // unchanged.
            HasOpened = true;
        }

        if (panel==null)
        {
            panel= win.gameObject.GetComponent<SignPanel>();
        }
        if (panel!=null)
        {
            panel.SetActive(true);
        }
    }

    protected override bool Init()
    {
        GameObjectInventory cmp = GetComponent<GameObjectInventory>();
        signBtn = cmp.GetComponent<Button>((int)EWidget.SignBtn);
        GameObject gridRoot = cmp.Get((int)EWidget.GridRoot);
        // Needs at least seven children under gridRoot, or GetChild throws. The infos are created
        // once here and refilled on every UpdateWidget.
        for (int i = 0; i < CellCount; i++)
        {
            infos[i] = new SignRewardInfo();
            Transform trans = gridRoot.transform.GetChild(i);
            SignRewardCell cell = trans.gameObject.AddComponent<SignRewardCell>();
            cell.Initialize(m_window);
            cells[i] = cell;
        }

        hourText = cmp.GetComponent<Text>((int)EWidget.HourText);
        timeText = cmp.GetComponent<Text>((int)EWidget.TimeText);
        signBtn.onClick.AddListener(OnSignBtnClicked);
		GameObject btn = cmp.Get ((int)EWidget.ReturnBtn);
		UIEventListener.Get (btn).SetEvent (UIEventType.PointerClick, OnReturnBtnClicked);
		// The SetActive override calls UpdateWidget, so the cells and texts are filled before the
		// window is first shown.
		SetActive (true);
        return base.Init();
    }

	protected override void RegisterListener()
    {
        // Each subscription here must be undone in RemoveListener with the same handler, or the
        // proxy handlers keep calling this panel.
        Singleton<EventManager>.instance.RegisterListener(EventID.SignPanel_Sign, OnSignBtnClicked);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20018].BubbleEventHandler += OnSignFreshTimeUpdate;
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20019].BubbleEventHandler += OnSignRecordUpdate;
		base.RegisterListener();
    }
	protected override void RemoveListener()
    {
        Singleton<EventManager>.instance.RemoveListener(EventID.SignPanel_Sign, OnSignBtnClicked);
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20018].BubbleEventHandler -= OnSignFreshTimeUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20019].BubbleEventHandler -= OnSignRecordUpdate;
        base.RemoveListener();
    }

	void OnSignBtnClicked()
    {
		// Also reached when a lit cell broadcasts SignPanel_Sign. The panel hides at once, and the
		// redraw comes later through the proxy update handlers.
		var packet = Packet.Empty(8051);
		CtiLobbyClient.instance.Send(packet);
		Umeng.Analytics.Event("DailySign");
		SetActive (false);
    }

	void OnSignFreshTimeUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        UpdateWidget();
    }
	void OnSignRecordUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        UpdateWidget();
    }
	void OnReturnBtnClicked(UIEvent e)
    {
		SetActive (false);
    }

	private static float GetLeftSeconds()
	{
        // signRewardFreshTime is read as seconds after the Unix epoch, placed on the local-time
        // epoch and compared with DateTime.Now. The result is positive while waiting, and zero or
        // negative when signing is open. For example, a refresh time one hour after now gives
        // 3600.
        System.DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
        long lTime = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().signRewardFreshTime;
        TimeSpan toNow = System.TimeSpan.FromSeconds((double)lTime);
        System.DateTime dtResult = dtStart.Add(toNow);
        TimeSpan timeSpan = dtResult.Subtract(System.DateTime.Now);
        return (float)timeSpan.TotalSeconds;
	}

	void UpdateWidget()
	{
		leftSeconds = GetLeftSeconds ();
		signBtn.interactable = leftSeconds <= 0;
        timeText.SetActiveSafely(leftSeconds > 0);
        int count = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().signRewardRecord;
        // A full record of 7 with signing open is treated as 10, which moves the display to the
        // second reward table with nothing finished. For example, with record 7 and 0 seconds
        // left, count becomes 10, then 0, every cell is unfinished and cells[0] lights up.
        if (count== 7 && leftSeconds <= 0)
        {
            count = 10;
        }
        // Below 10 the first table is shown. For example, with a record of 3, cells 0 to 2 are
        // marked finished.
        if (count < 10)
        {
            for (int i = 0; i < 7; i++)
        {
            int id = i + 1;
            NewSignReward sign;
            if (StaticDataManager.instance.newSignMap.TryGetValue(id, out sign))
            {
                infos[i].Adapt(sign);
                cells[i].SetCell(infos[i]);
                cells[i].Finish = count >= id;
            }
        }
        }
        else
        {
            // From 10 upward the second table is used, offset by 10. For example, with record 12,
            // cells 0 and 1 are finished and cells[2] is next.
            count -= 10;
            for (int i = 0; i < 7; i++)
            {
                int id = i + 1;
                SignReward sign;
                if (StaticDataManager.instance.signMap.TryGetValue(id, out sign))
                {
                    infos[i].Adapt(sign);
                    cells[i].SetCell(infos[i]);
                    cells[i].Finish = count >= id;
                }
            }
        }

        // count is the index of the next reward to claim. When all seven are done it is 7, so no
        // cell lights up. SetCell has just cleared every cell's clickability, so at most this one
        // can be clicked.
        if (count < cells.Length)
        {
            if (leftSeconds <= 0)
            {
                cells[count].SetCanClick(true);
            }
        }
	}

	public override void SetActive(bool isActive)
	{
		if (isActive) 
		{
			UpdateWidget ();
		}
		base.SetActive (isActive);
	}

    private void Update()
    {
        if (leftSeconds > 0)
        {
            leftSeconds -= Time.deltaTime;
            // With 3725.4 seconds left, the ceiling is 3726, which gives hour 1 and 126 seconds
            // passed to GetTime.
            int lastsecond = Mathf.CeilToInt(leftSeconds);
            if (lastsecond != lastSeconds)
            {
                lastSeconds = lastsecond;
                int hour = lastsecond / 3600;
                lastsecond = Mathf.Abs(lastsecond) % 3600;
                hourText.text = NumericStringManager.instance.GetNumber(hour);
                timeText.text = NumericStringManager.instance.GetTime(lastsecond);
            }

            // Crossing zero re-reads the server time, which enables the button and lights the next
            // cell.
            if (leftSeconds<0)
            {
                UpdateWidget();
            }
        }
    }
}
