/*
 * Builds and wires the lobby's top bar. SetUIObject looks up each widget by its EWidget index in
 * the inventory, initializes the child panels and attaches click handlers, then sets the flag and
 * requests reward-mail data from the lobby server. RegisterListener and RemoveListener attach and
 * detach handlers on the event manager and on the proxy model's mail-digest and nick entries. The
 * mail digest is cached in mailsCachedMD5, so mail data is fetched again only when the server-side
 * digest changes. Flag and head-icon clicks are refused unless the player's status is LOBBY.
 */
using Chiji.Gameplay;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.Sound;
using Google.Protobuf;
using io.dranonix.chiji_protocol;
using Io.Dranonix.ChijiProtocol.Pb;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 大厅界面顶部菜单
/// </summary>
public class LobbyTopPanelNew : UIBase<LobbyTopPanelNew>
{
	public enum EDefaultNation
	{
		Default = 0,
		UN = 1
	}

	/// <summary>
	/// Indexed by EDefaultNation values: index 0 holds the nation value that counts as unset, and
	/// index 1 holds the nation whose flag is shown in its place. UpdateFlag relies on this order.
	/// </summary>
	public static readonly List<int> defaultNationList = new List<int> { (int)EDefaultNation.Default, 35050 };

	private GameObject settingBtn;                          // 设置按钮

	private Image flagImage;                                //选中的国旗

	private HeadShotPanel nameText;                         // 头像面板

	private MatchWidget matchWidget;                        // 匹配部件

	private SelectCountry selectedCountry;                  // 战区、国家的选择
	private RechargePanel rechargePanel;                    // 充值面板
	private GameObject returnBtn;

	private FriendRootPanel friendRoot;                      // 好友

	private GameObject leftTop;

	private LobbyPersonInfo        personInfo;                       //形象界面

	private LobbySDKReward sdkReward;                                  // 签到奖励
	
	/// <summary>
	/// Last mail digest read from the proxy model. It is null until the first UpdateMailsMD5 call,
	/// and that first call only stores the value and sends no fetch.
	/// </summary>
	private ByteString                   mailsCachedMD5;

	/// <summary>
	/// Each value is a positional index into the window's GameObjectInventory, so inserting or
	/// reordering entries changes which object every later lookup returns.
	/// </summary>
	private enum EWidget
	{
		SettingBtn = 0,
		NameText,
		ChooseFlagBtn,
		MatchBtn,
		HelpBtn,
		MatchRoot,
		MailBtn,
		MoneyContain,
		RechargeAdd,
		WifiRoot,
		BatteryRoot,
		GuideRootGuideRoot,
		GuideBtn2,
		ReturnBtn,
		FriendBtn,
		LeftTop,

		PersonRoot,

		SDKReward,
	}

	/// <summary>
	/// 初始化界面控件
	/// </summary>
	protected override void SetUIObject ()
	{
		//headshot相关
		nameText = inventory.AddComponent<HeadShotPanel>((int)EWidget.NameText);
		nameText.Initialize(m_window);

		//开始匹配相关
		matchWidget = inventory.AddComponent<MatchWidget>((int)EWidget.MatchRoot);
		matchWidget.Initialize(m_window);

		//人物详情
		personInfo = inventory.AddComponent<LobbyPersonInfo>((int) EWidget.PersonRoot);
		personInfo.Initialize (m_window);
		// Hidden right after setup; OnHeadIconClicked activates and opens it.
		personInfo.gameObject.SetActive (false);

		// 签到界面
		sdkReward = inventory.AddComponent<LobbySDKReward>((int) EWidget.SDKReward);
		sdkReward.Initialize (m_window);
		// Starts hidden; only OpenSDKReward shows it.
		sdkReward.gameObject.SetActive (false);

		//设置面板按钮
		settingBtn = inventory.Get((int) EWidget.SettingBtn);
		UIEventListener.Get(settingBtn).SetEvent(UIEventType.PointerClick, OnSettingBtnClicked);

		//客服按钮
		GameObject helpBtn = inventory.Get((int)EWidget.HelpBtn);
		// Passes an EventID instead of a method, so the click is routed as that event rather than
		// handled in this class.
		UIEventListener.Get(helpBtn).SetEvent(UIEventType.PointerClick, EventID.SupportPanel_Opened);

		//国旗选中
		flagImage = inventory.GetComponent<Image>((int)EWidget.ChooseFlagBtn);
		GameObject chooseFlagBtn = inventory.Get((int)EWidget.ChooseFlagBtn);
		UIEventListener.Get(chooseFlagBtn).SetEvent(UIEventType.PointerClick, OnChooseFlagBtnClicked);

		//信箱部分
		GameObject mailBtn = inventory.Get((int) EWidget.MailBtn);
		// The mail button carries both this EmailRoot component and the click handler that is
		// registered a few lines below.
		mailBtn.AddComponent<EmailRoot>().Initialize(m_window);

		//充值面板
		GameObject rechargeAdd = inventory.Get((int) EWidget.RechargeAdd);
		UIEventListener.Get(rechargeAdd).SetEvent(UIEventType.PointerClick, OpenRechargePanel);

		MoneyTopPanel moneyContain = inventory.AddComponent <MoneyTopPanel>((int) EWidget.MoneyContain);
		moneyContain.Initialize(m_window);

		UIEventListener.Get(mailBtn).SetEvent(UIEventType.PointerClick, OnMailBtnClicked);

		//网络信号与电池
		WifiPanel wifiPanel = inventory.AddComponent<WifiPanel>((int) EWidget.WifiRoot);

		
		returnBtn = inventory.Get ((int)EWidget.ReturnBtn);


		//好友部分
		friendRoot = inventory.AddComponent<FriendRootPanel> ((int)EWidget.FriendBtn);
		friendRoot.Initialize (m_window);

		leftTop = inventory.Get ((int)EWidget.LeftTop);
		
		//首次进入大厅
		if (GameManager.instance.isFirstLogin)
		{
			// Clears the flag so later lobby entries see isFirstLogin as false.
			GameManager.instance.isFirstLogin = false;
		}

		wifiPanel.Initialize(m_window);

		//更新国旗
		UpdateFlag();

		// Requests reward-mail data once at setup; after this, requests are sent only from
		// UpdateMailsMD5 when the digest changes.
		SendFetchEmail();

		// Makes both gender icons of the headshot clickable. raycastTarget is switched on so the
		// Image receives pointer events at all, and either icon opens the person panel through
		// OnHeadIconClicked. An icon that is not found is skipped.
		if (null != nameText)
		{
			Image maleDef = nameText.gameObject.FindChildComponent<Image>("MaleIcon");
			if (null != maleDef)
			{
				maleDef.raycastTarget = true;
				UIEventListener.Get(maleDef.gameObject).SetEvent(UIEventType.PointerClick, OnHeadIconClicked);

			}	
			Image femaleDef = nameText.gameObject.FindChildComponent<Image>("FemaleIcon");
			if (null != femaleDef)
			{
				femaleDef.raycastTarget = true;
				UIEventListener.Get(femaleDef.gameObject).SetEvent(UIEventType.PointerClick, OnHeadIconClicked);
			}
		}

		base.SetUIObject();
	}

	/// <summary>
	/// Builds a CM_FETCH_MAIL_DATA packet with NeedData set to true and sends it on the lobby
	/// connection; nothing is awaited here.
	/// </summary>
	private void SendFetchEmail(){
		FetchRewardMailDataParam fetchRewardMailDataParam = new FetchRewardMailDataParam ();
		fetchRewardMailDataParam.NeedData = true;
		Packet packet = Packet.New ((ushort)IDConstants.CM_FETCH_MAIL_DATA, fetchRewardMailDataParam);
		CtiLobbyClient.instance.Send(packet);
	}


	/// <summary>
	/// Each subscription here has a matching removal in RemoveListener. Adding one without the
	/// other leaves a handler attached to the shared singleton managers after this panel goes away.
	/// </summary>
	protected override void RegisterListener()
	{
		EventManager.instance.RegisterListener(EventID.SettingPanel_Opened, OnSettingPanelOpened);
		EventManager.instance.RegisterListener(EventID.SettingPanel_Closed, OnSettingPanelClosed);

		EventManager.instance.RegisterListener<bool>(EventID.LobbyTopHeadShot, ChangeHeadShot);

		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int) PM.rewardMailDataMD5].BubbleEventHandler +=
			UpdateMailsMD5;
		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int) PM.nick].BubbleEventHandler +=
			OnPlayerNameUpdate;
	}

	/// <summary>
	/// Reads the current digest from the proxy model, not from bubbleEvent, so OnMailBtnClicked can
	/// call it with null. A fetch is sent only when a digest was already cached and the new one
	/// differs; ByteString's != compares contents. Example: the cache is null and digest A arrives,
	/// so A is stored and nothing is fetched. Then digest B arrives, B differs from A, a fetch is
	/// sent and the cache becomes B. B arriving again sends nothing.
	/// </summary>
	private void UpdateMailsMD5(ProxyModelUpdateEvent bubbleEvent){
		ByteString md5 = ProxyModelManager.instance.chijiProxyModelHandler ().MailDataPM().rewardMailDataMD5.Md5;
		if( md5 != mailsCachedMD5 && mailsCachedMD5 != null )
			SendFetchEmail ();
		mailsCachedMD5 = md5;
	}

	protected override void RemoveListener()
	{
		EventManager.instance.RemoveListener(EventID.SettingPanel_Opened, OnSettingPanelOpened);
		EventManager.instance.RemoveListener(EventID.SettingPanel_Closed, OnSettingPanelClosed);
		
		EventManager.instance.RemoveListener<bool>(EventID.LobbyTopHeadShot, ChangeHeadShot);

		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int) PM.rewardMailDataMD5].BubbleEventHandler -=
			UpdateMailsMD5;
		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int) PM.nick].BubbleEventHandler -=
			OnPlayerNameUpdate;
	}

	/// <summary>
	/// Shows or hides the whole left-top group, driven by the LobbyTopHeadShot event.
	/// </summary>
	private void ChangeHeadShot(bool canSee)
	{
		leftTop.SetActive(canSee);
	}
	
	//进入充值页面
	private void OpenRechargePanel(UIEvent e)
	{
		// Opens the recharge window from its prefab path, then announces it and records the
		// ClickCharge analytics event.
		RechargePanel.CreateWindow("Exporter/UI/Lobby/Prefabs/RechagePanel");
		EventManager.instance.BroadCast(EventID.RechargePanel_Opened);
		EventManager.instance.BroadCast(EventID.EVT_PAY_FROM_LOBBY);

		Umeng.Analytics.Event("ClickCharge");
	}

	//设置界面打开之后，隐藏按钮
	private void OnSettingPanelOpened()
	{
		settingBtn.SetActive(false);
	}

	//设置界面关闭后，打开按钮
	private void OnSettingPanelClosed()
	{
		settingBtn.SetActive(true);
	}

	/// <summary>
	/// 玩家名字改变
	/// </summary>
	/// <param name="bubbleevent"></param>
	private void OnPlayerNameUpdate(ProxyModelUpdateEvent bubbleevent)
	{
		// Any nick change re-reads the nation and redraws the flag.
		UpdateFlag();
	}

	/// 构造国家选择列表，显示战区国家列表
	private void OenCountryPanel()
	{
		// The country window is created once and reused; later clicks only rebroadcast
		// CountryFlagOpen and reset the window to the Change state.
		if (null == selectedCountry)
		{
			selectedCountry = SelectCountry.CreateWindow();
		}
		EventManager.instance.BroadCast(EventID.CountryFlagOpen);
		selectedCountry.ChangeStateAndInit(SelectCountry.States.Change);
		
	}
	
	/// 点击选国旗进入战区界面
	void OnChooseFlagBtnClicked(UIEvent e)
	{
		// Same LOBBY check as OnHeadIconClicked: in any other status a message box is shown and
		// the country panel stays closed.
		PlayerGameStatus playerStatus = (PlayerGameStatus)ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().status;
		if (playerStatus != PlayerGameStatus.LOBBY)
		{
			MessageBox.Show(19059, 18030, EMsgBtnType.Confirm, null);
			return;
		}

		OenCountryPanel();
	}

	/// 点开信件按钮
	private void OnMailBtnClicked (UIEvent e)
	{
		EmailContainer.CreateWindow ("Exporter/UI/Lobby/Prefabs/MailPanel");
		// Passes null because UpdateMailsMD5 ignores its argument. Opening the mail box re-checks
		// the digest and fetches if it changed.
		UpdateMailsMD5(null);
		EventManager.instance.BroadCast (EventID.MailBox_Opened);
		EventManager.instance.BroadCast (EventID.EVT_OPEN_MAIL_PANEL );
	}

	/// 点开设置界面
	private void OnSettingBtnClicked(UIEvent e)
	{
		EventManager.instance.BroadCast(EventID.SettingPanel_Opened);
	
		EventManager.instance.BroadCast(EventID.EVT_OPEN_SETTING_PANEL);
	}

	public void OnHeadIconClicked(UIEvent e)
	{
		PlayerGameStatus playerStatus = (PlayerGameStatus)ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().status;
		if (playerStatus != PlayerGameStatus.LOBBY)
		{
			MessageBox.Show(19059, 18030, EMsgBtnType.Confirm, null);
			return;
		}
		// If personInfo is missing, the character camera is still disabled and the OK sound still
		// plays.
		if (null != personInfo)
		{
			personInfo.gameObject.SetActive (true);
			personInfo.Open ();
			EventManager.instance.BroadCast (EventID.CloseLeaveTeamPane);
		}

		ShowCharacter.EnableUIShowCamera (false);
		CommonUISound.instance.Play (CommonUISound.E_AUDIO_CLIP_ID.E_OK);
	}

	public void OpenSDKReward(){
		// Does nothing when the reward widget was not set up.
		if (null == sdkReward) return;

		sdkReward.gameObject.SetActive (true);
		sdkReward.OpenQuest ();

		ShowCharacter.EnableUIShowCamera (false);
	}

	public void UpdateFlag()
	{
		// Nation 0 (defaultNationList[0]) is shown as defaultNationList[1], which is 35050; any
		// other value passes through. Example: nation 0 shows the sprite for 35050, and nation 12
		// shows the sprite for 12.
		int n = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().nation;
		if (n == defaultNationList[(int)EDefaultNation.Default])
			n = defaultNationList [(int)EDefaultNation.UN];
		flagImage.sprite = UISpriteUtility.GetNationSprite(n);
	}
}
