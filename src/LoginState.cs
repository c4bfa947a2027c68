/*
 * Starts the login stage: it marks the stage as login, resets reconnection and loads the login
 * scene. Once the scene loads, it shows the login panel, plus the notice panel unless AutoLogin is
 * set.
 */
using UnityEngine;
using Calrorel.Network;
using Chiji.Network;
using Chiji.Game;

public class LoginState : State
{
	public static string SdkID = string.Empty;
	public static bool AutoLogin = false;
	public static E_SDK_TYPE SdkType;

	public override void OnEnter()
	{
		CtiGameplayFramework.g_gameStage = CtiGameplayFramework.EGameStage.E_GAME_STAGE_LOGIN;
		CtiReconnection.instance.Reset();
		
		MonoSingleton<CtiLoadingManager>.instance.LoadScene("LoginScene", OnLoginSceneLoaded);
	}

	public override void OnExit()
	{
		//cleanup all dialog
		Singleton<Chiji.Gameplay.UI.UIWindowManager>.instance.CloseAllWindow();
	}

	private void OnLoginSceneLoaded()
	{
		LoginPanel.CreateWindow();
		if( !AutoLogin )
		{
			NoticePanel.CreateWindow();
		}
	}
}
