/*
 * Enters the character-creation stage and loads CreateCharaScene with a callback. The callback
 * opens the language choice panel and broadcasts its open event. On exit, every window is closed.
 */
using Chiji.Gameplay.Utilities;

public class CreateCharaState : State
{
    public override void OnEnter()
    {
        Chiji.Game.CtiGameplayFramework.g_gameStage = Chiji.Game.CtiGameplayFramework.EGameStage.E_GAME_STAGE_CHARACTER_CREATION;
        MonoSingleton<Chiji.Game.CtiLoadingManager>.instance.LoadScene("CreateCharaScene", OnLobbySceneLoaded);
    }

    public override void OnExit()
    {
        Singleton<Chiji.Gameplay.UI.UIWindowManager>.instance.CloseAllWindow();
    }

    void OnLobbySceneLoaded()
    {
        LanguageChoosePanel.CreateWindow();
        Singleton<EventManager>.instance.BroadCast(EventID.LanguageChooseOpen);
    }
}
