// Stand-in for the Unity player's side of the engine: the host's entry to the engine stand-in, not a Unity API.
// Unity's player runs the frames, reads the devices and shows the scene; here the host program (and the tests)
// do it through this class:
//   EngineHost.Step(dt)            runs one frame of the player loop (Start, FixedUpdate at the fixed rate,
//                                  Update, Invoke calls, coroutines, LateUpdate, end-of-frame coroutines,
//                                  destruction, and scene loads requested in an earlier frame);
//   EngineHost.GetRootGameObjects() lists the scene's root objects (to find the open windows);
//   EngineHost.SetKey / SetTouches feed Input;
//   EngineHost.prefabContent      fills the blank prefab templates that Resources makes;
//   EngineHost.sceneContent       puts a loaded scene's objects in place;
//   EngineHost.Reset()             destroys every object and clears the clock, input, coroutines and scenes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class EngineHost
    {
        // ---- frames ----

        // Runs one frame that advances the clock by deltaTime seconds of unscaled time.
        public static void Step(float deltaTime) { PlayerLoopCore.Step(deltaTime); }

        // The root GameObjects of the scene (objects kept by DontDestroyOnLoad included), in sibling order.
        public static GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            foreach (var t in PlayerLoopCore.Roots)
                if (!t.m_GameObject.m_Destroyed) list.Add(t.m_GameObject);
            return list.ToArray();
        }

        // Destroys every scene object at once and resets the clock, input, coroutines, invokes, scenes, the
        // Resources cache, quitRequested and openedUrls (PlayerPrefs and the log settings stay).
        public static void Reset() { PlayerLoopCore.Reset(); }

        // ---- assets ----

        // The content of a prefab asset: called with the resource path and the blank template each time
        // Resources makes a prefab, before anyone clones it (Unity reads it from the project's asset data).
        public static Action<string, GameObject> prefabContent { get; set; }

        // The content of a scene: called with the scene's name each time a scene is loaded, after the old
        // scene's objects are gone (Unity reads it from the scene file).
        public static Action<string> sceneContent { get; set; }

        // ---- input ----

        // Presses (down = true) or releases a key; GetKeyDown sees a press in the next frame.
        public static void SetKey(KeyCode key, bool down) { Input.SetKey(key, down); }

        // The touches Input reports during the next frame only (the host sends them again, with their new
        // phases, for each frame a finger stays down).
        public static void SetTouches(params Touch[] touches) { Input.SetTouches(touches); }

        // ---- application ----

        // Set by Application.Quit: the host ends the program when it sees it.
        public static bool quitRequested { get; internal set; }

        // The URLs that Application.OpenURL was asked to open, oldest first.
        public static readonly List<string> openedUrls = new List<string>();

        // Where Application.persistentDataPath points (default: the folder ".chiji" in the user's home).
        public static string persistentDataPath
        {
            get { return Application.s_PersistentDataPath; }
            set
            {
                Application.s_PersistentDataPath = value;
                PlayerPrefs.Reload();
            }
        }

        // What Application.internetReachability reports.
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        // ---- log ----

        // Where Debug writes its messages (standard error by default; null for nowhere).
        public static TextWriter logWriter { get; set; } = Console.Error;

        // The least severe kind of message that is written: LogType.Log writes everything, LogType.Warning
        // warnings and errors, LogType.Error errors and exceptions only.
        public static LogType logLevel { get; set; } = LogType.Log;

        // Raised for every message Debug receives (message, stack trace or "", type), written or not.
        public static event Action<string, string, LogType> logMessageReceived;

        internal static void RaiseLog(string message, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(message, stackTrace, type);
        }
    }
}
