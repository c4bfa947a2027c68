using System.IO;
using Chiji.Gameplay;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using UnityEngine;
using UnityEngine.EventSystems;
using Chiji.resources;
using Xunit;

// The engine stand-in is one global world: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Chiji.Tests
{
    // A fresh world for each test: no objects, no windows, no listeners; saved data in a folder of the tests' own.
    internal static class TestGame
    {
        static TestGame()
        {
            // Runs once, before the first use. Saved settings go to a temp folder, never the real
            // one.
            EngineHost.persistentDataPath = Path.Combine(Path.GetTempPath(), "chiji-tests");
            EngineHost.logWriter = null;
        }

        public static void Fresh()
        {
            // This runs before the reset, while the world the battle built is still there.
            if (MonoSingleton<GameManager>.HasInstance() && MonoSingleton<GameManager>.instance.stateMachine.currentState is BattleState)
                MonoSingleton<GameManager>.instance.stateMachine.currentState.OnExit();   // a battle the test left: the game's exit from it
            EngineHost.Reset();
            // The world is reset first, then these singletons are dropped, so the next access to
            // each builds a fresh one.
            Singleton<UIWindowManager>.DestroyInstance();
            Singleton<EventManager>.DestroyInstance();
            Singleton<LoginModel>.DestroyInstance();
        }

        public static void Frames(int count)
        {
            // A fixed 1/30 s per frame, so 30 frames is one second of game time.
            for (int i = 0; i < count; i++) EngineHost.Step(1f / 30f);
        }

        // A finger's swipe over an object: pressed, moved by delta, released, a frame after each.
        public static void Swipe(GameObject go, Vector2 delta)
        {
            PointerInput.Down(go);
            Frames(1);
            PointerInput.Drag(go, delta);
            Frames(1);
            PointerInput.Up();
            Frames(1);
        }
    }
}
