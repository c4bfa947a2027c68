/*
 * Drives the lobby stage: entering marks the stage as lobby, subscribes two events, loads the
 * lobby scene and broadcasts the enter event, and exiting reverses this. When the scene finishes
 * loading, it resets the async client, may show the guide prompt, builds the lobby panels and
 * sends an empty packet. The guide prompt and its cancel confirmation reopen each other until the
 * player either enters the guide or confirms cancelling. The eventOnce flags make each of the
 * three guide broadcasts fire at most once per state instance.
 */
using UnityEngine;
using Calrorel.Network;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.Game;

public class LobbyState : State
{
	private bool isNoticed;

	public override void OnEnter()
	{
		CtiGameplayFramework.g_gameStage = CtiGameplayFramework.EGameStage.E_GAME_STAGE_LOBBY;
		// The same method delegates are passed to RemoveListener in OnExit, so the subscriptions
		// match and get removed.
		RegisterListener();
		UISpriteUtility.PrepareOnLobbyEnter();
		MonoSingleton<CtiLoadingManager>.instance.LoadScene("LobbyScene", OnLobbySceneLoaded);
		Singleton<EventManager>.instance.BroadCast(EventID.Enter_Lobby);
		// A reward video load is requested only when none is ready, so re-entering the lobby does
		// not start another load.
		if( !AdmobCtrl.instance.IsRewardVideoReady() )
		{
			AdmobCtrl.instance.LoadRewardVideo();
		}
	}

	public override void OnExit()
	{
		RemoveListener();

		//cleanup all dialog
		Singleton<UIWindowManager>.instance.CloseAllWindow();

		// clean MessageBox ref
		MessageBox.ForceHide();

		UISpriteUtility.CleanOnLobbyExit();

		Singleton<EventManager>.instance.BroadCast(EventID.Exit_Lobby);
	}

	private void RegisterListener()
	{
		Singleton<EventManager>.instance.RegisterListener(EventID.NoticePanel_ConfirmBtn_Clicked, OnNoticePanelConfirmBtnClicked);
		Singleton<EventManager>.instance.RegisterListener(EventID.Continue_LobbyScene, StartWithoutNotice);
	}

	private void RemoveListener()
	{
		Singleton<EventManager>.instance.RemoveListener(EventID.NoticePanel_ConfirmBtn_Clicked, OnNoticePanelConfirmBtnClicked);
		Singleton<EventManager>.instance.RemoveListener(EventID.Continue_LobbyScene, StartWithoutNotice);
	}

	private void OnNoticePanelConfirmBtnClicked( UIEvent e )
	{
		StartWithoutNotice();
	}

	private void OnLobbySceneLoaded()
	{
		CtiReconnection.instance.ResetAsyncClient();

		// A progress of 0 shows the guide prompt; OnCancelConfirm sets it to 1, which stops the
		// prompt and lets TryCreateSignPanel proceed.
		if( Singleton<SettingManager>.instance.GetEnum(ESettingType.GuideProgress) == 0 )
		{
			MessageBox.Show(19059, 80074, EMsgBtnType.Confirm, OnEnterGuide, EMsgBtnType.Cancel, OnCancelClicked);
		}
			
		// The panels are built at once, without waiting for the player's answer to the prompt.
		StartWithoutNotice();
		var checkHandle = Packet.Empty(8039);
		CtiLobbyClient.instance.Send(checkHandle, true);
	}

	/// <summary>
	/// Index 0 is for cancel, 1 for confirm-cancel and 2 for entering the guide; the flags are
	/// never reset, so they persist across lobby re-entries.
	/// </summary>
	private bool[] eventOnce = new bool[3];

	private void OnCancelClicked()
	{
		if( eventOnce[0] == false )
		{
			eventOnce[0] = true;
			Singleton<EventManager>.instance.BroadCast(EventID.EVT_CANCEL_ENTER_GUIDE);
		}
		MessageBox.Show(19059, 80075, EMsgBtnType.Confirm, OnCancelConfirm, EMsgBtnType.Cancel, OnCancelCancel);
	}

	private void OnCancelConfirm()
	{
		if(eventOnce[1] == false)
		{
			eventOnce[1] = true;
			Singleton<EventManager>.instance.BroadCast(EventID.EVT_CONFIRM_CANCEL_ENTER_GUIDE);
		}
		Singleton<SettingManager>.instance.SetEnum(ESettingType.GuideProgress, 1);
		SignPanel.TryCreateWindow();
	}

	private void OnCancelCancel()
	{
		// Cancelling the cancel reopens the original guide prompt, closing the loop with
		// OnCancelClicked.
		MessageBox.Show(19059, 80074, EMsgBtnType.Confirm, OnEnterGuide, EMsgBtnType.Cancel, OnCancelClicked);
	}

	private void OnEnterGuide()
	{
		if(eventOnce[2] == false)
		{
			eventOnce[2] = true;
			Singleton<EventManager>.instance.BroadCast(EventID.EVT_CONFIRM_ENTER_GUIDE);
		}
		CtiGameplayFramework.instance.EnterGuideGame();
	}

	private void StartWithoutNotice()
	{
		var lobbyMainPanel = LobbyPanelNew.CreateWindow("Exporter/UI/Lobby/Prefabs/LobbyPanelNews");
		lobbyMainPanel.PanelType = PanelType.MainPanel;
		var topPanel = LobbyTopPanelNew.CreateWindow("Exporter/UI/Lobby/Prefabs/LobbyTopPanelNew");
		SettingPanel.CreateWindow(SettingPanel.EType.Lobby);

		TryCreateSignPanel();
	}

	private void TryCreateSignPanel()
	{
		var playerPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
		// The sign panel is skipped for player status 3 or 4, or while guide progress is still 0.
		if( playerPM.status == 3 || playerPM.status == 4 || Singleton<SettingManager>.instance.GetEnum(ESettingType.GuideProgress) == 0 )
		{
			return;
		}
		SignPanel.TryCreateWindow();
	}
}
