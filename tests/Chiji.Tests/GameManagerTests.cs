using Chiji.Gameplay;
using Chiji.Gameplay.UI;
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
    }
}
