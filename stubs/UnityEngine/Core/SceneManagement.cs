// Stand-in for Unity's UnityEngine.SceneManagement (SceneManager, LoadSceneMode). There are no scene
// files: loading a scene by name destroys every root object not kept by DontDestroyOnLoad (single mode) and
// reports the scene loaded at the start of the next frame.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public static class SceneManager
    {
        private sealed class PendingLoad
        {
            public string name;
            public LoadSceneMode mode;
            public AsyncOperation op;
            public int requestFrame;
        }

        private static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Queue(sceneName, mode).op; }

        private static PendingLoad Queue(string sceneName, LoadSceneMode mode)
        {
            var load = new PendingLoad { name = sceneName, mode = mode, op = new AsyncOperation(), requestFrame = Time.frameCount };
            s_Pending.Add(load);
            return load;
        }

        // At the start of a frame: performs the loads asked in an earlier frame (in order); a load whose
        // allowSceneActivation is false waits at progress 0.9.
        internal static void ProcessPendingLoads()
        {
            while (s_Pending.Count > 0)
            {
                var load = s_Pending[0];
                if (load.requestFrame >= Time.frameCount) return;
                if (!load.op.allowSceneActivation)
                {
                    load.op.SetProgress(0.9f);
                    return;
                }
                s_Pending.RemoveAt(0);
                if (load.mode == LoadSceneMode.Single)
                {
                    foreach (var root in PlayerLoopCore.Roots.ToArray())
                    {
                        GameObject go = root.m_GameObject;
                        if (!go.m_DontDestroyOnLoad) PlayerLoopCore.DestroyNow(go);
                    }
                }
                EngineHost.sceneContent?.Invoke(load.name);
                load.op.SetDone();
            }
        }

        internal static void Reset()
        {
            s_Pending.Clear();
        }
    }
}
