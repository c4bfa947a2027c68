using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Chiji.Game
{
    /// <summary>Loads the game's scenes by name (login, lobby, battle towns).</summary>
    public class CtiLoadingManager : MonoSingleton<CtiLoadingManager>
    {
        /// <summary>Loads a scene in the background and calls onLoaded once it is the active scene.</summary>
        public void LoadScene(string sceneName, Action onLoaded)
        {
            StartCoroutine(LoadSceneRoutine(sceneName, onLoaded));
        }

        /// <summary>Switches to a scene at once (it is in place at the next frame).</summary>
        public void LoadSceneSync(string sceneName)
        {
            SceneManager.LoadScene(sceneName);
        }

        IEnumerator LoadSceneRoutine(string sceneName, Action onLoaded)
        {
            AsyncOperation op = SceneManager.LoadSceneAsync(sceneName);
            while (!op.isDone)
                yield return null;
            if (onLoaded != null)
                onLoaded();
        }
    }
}
