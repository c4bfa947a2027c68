// Stand-in for Unity's UnityEngine.Application, RuntimePlatform, NetworkReachability, SystemInfo and Screen.
// persistentDataPath is the folder ".chiji" in the user's home; dataPath and streamingAssetsPath
// are beside the program.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13,
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2,
    }

    public static class Application
    {
        internal static string s_PersistentDataPath = DefaultPersistentDataPath();

        private static string DefaultPersistentDataPath()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (string.IsNullOrEmpty(home)) home = AppContext.BaseDirectory;
            return Path.Combine(home, ".chiji").Replace('\\', '/');
        }

        // The folder of the game's saved files (created on first use).
        public static string persistentDataPath
        {
            get
            {
                try { Directory.CreateDirectory(s_PersistentDataPath); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
                return s_PersistentDataPath;
            }
        }

        // The program's own folder.
        public static string dataPath
        {
            get { return AppContext.BaseDirectory.TrimEnd('/', '\\').Replace('\\', '/'); }
        }

        public static string streamingAssetsPath
        {
            get { return dataPath + "/StreamingAssets"; }
        }

        public static RuntimePlatform platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static bool isPlaying { get { return true; } }

        /// <summary>
        /// Always "1.0" in this stub; Unity returns the application version set in the player
        /// settings.
        /// </summary>
        public static string version { get { return "1.0"; } }

        public static NetworkReachability internetReachability { get { return EngineHost.internetReachability; } }

        // Asks the host to end the program (see EngineHost.quitRequested).
        public static void Quit()
        {
            EngineHost.quitRequested = true;
        }

        // There is no browser: the URL is logged and kept in EngineHost.openedUrls.
        public static void OpenURL(string url)
        {
            EngineHost.openedUrls.Add(url);
            Debug.Log("OpenURL: " + url);
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Always 2000 in this stub; Unity reports the processor's actual frequency in MHz.
        /// </summary>
        public static int processorFrequency { get { return 2000; } }

        public static int systemMemorySize
        {
            // This stub reports, in MB, the memory the .NET garbage collector may use; Unity
            // reports the system's RAM size.
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }

        public static string graphicsDeviceName { get { return "None"; } }
    }

    // A fixed 1280x720 screen.
    public static class Screen
    {
        private static int s_Width = 1280;
        private static int s_Height = 720;

        public static int width { get { return s_Width; } }

        public static int height { get { return s_Height; } }

        public static float dpi { get { return 160f; } }

        /// <summary>
        /// fullscreen is ignored in this stub; Unity also switches the window into or out of
        /// fullscreen.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            if (width > 0) s_Width = width;
            if (height > 0) s_Height = height;
        }
    }
}
