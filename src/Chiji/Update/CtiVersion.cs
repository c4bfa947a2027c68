namespace Chiji.Update
{
    /// <summary>The client's version (major.minor.build), shown at login and checked against the server list's.</summary>
    public class CtiVersion : Singleton<CtiVersion>
    {
        public const int kMajor = 1;
        public const int kMinor = 0;
        public const int kBuild = 0;

        public string GetString()
        {
            return kMajor + "." + kMinor + "." + kBuild;
        }

        /// <summary>True when this client is at least version major.minor.build (the version the server asks for).</summary>
        public bool VersionCompare(int major, int minor, int build)
        {
            if (kMajor != major) return kMajor > major;
            if (kMinor != minor) return kMinor > minor;
            return kBuild >= build;
        }
    }
}
