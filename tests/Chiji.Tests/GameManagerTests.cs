using Chiji.GameServer;
using Chiji.Gameplay;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.resources;
using UnityEngine;
using Xunit;

namespace Chiji.Tests
{
    // The start as the host runs it: the first scene's object with the GameManager, on the player loop.
    public class GameManagerTests
    {
        private static GameManager Boot()
        {
            // A fresh game each time; the three frames let the GameManager start and enter
            // LoginState.
            TestGame.Fresh();
            GameManager manager = new GameObject("GameManager").AddComponent<GameManager>();
            TestGame.Frames(3);
            return manager;
        }

        [Fact]
        public void FreshStart_EntersLogin_AndOpensTheLoginWindow()
        {
            GameManager manager = Boot();
            Assert.IsType<LoginState>(manager.stateMachine.currentState);
            Assert.NotNull(Singleton<UIWindowManager>.instance.GetWindow("Exporter/UI/Login/Prefabs/LoginPanel"));
        }

        // The settlement's quit in a battle (here the tutorial): leaveFight is set, the machine goes back to the lobby
        // on the next frame and clears it.
        [Fact]
        public void SettlementQuit_InBattle_ReturnsToTheLobby_AndClearsLeaveFight()
        {
            using (GameServerHost server = GameServerTests.StartServer())
            {
                GameManager manager = TutorialBattleTests.EnterTutorial(server);

                // The broadcast sets leaveFight at once, and the state machine acts on it only on
                // the next frame.
                EventManager.instance.BroadCast(EventID.Settlement_Quit);
                Assert.True(manager.leaveFight);
                TestGame.Frames(1);

                Assert.IsType<LobbyState>(manager.stateMachine.currentState);
                Assert.False(manager.leaveFight);
                // The lobby link is closed so the next test does not inherit it.
                CtiLobbyClient.instance.Close();
                TestGame.Frames(2);
            }
        }
    }
}
