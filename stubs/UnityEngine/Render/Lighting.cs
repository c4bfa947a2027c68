// Stand-in for Unity's UnityEngine.Light, RenderSettings, QualitySettings, Gizmos and StaticBatchingUtility,
// with the enums they take: plain holders of what is set on them (nothing is drawn).
namespace UnityEngine
{
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    public enum AnisotropicFiltering { Disable = 0, Enable = 1, ForceEnable = 2 }

    public enum BlendWeights { OneBone = 1, TwoBones = 2, FourBones = 4 }

    public class Light : Behaviour
    {
        public LightShadows shadows { get; set; }
        public int cullingMask { get; set; } = -1;
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Material skybox { get; set; }
    }

    public static class QualitySettings
    {
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static float lodBias { get; set; } = 1f;
        public static BlendWeights blendWeights { get; set; } = BlendWeights.FourBones;
        public static int masterTextureLimit { get; set; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// Empty here, where Unity draws the sphere in the Scene view.
        /// </summary>
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class StaticBatchingUtility
    {
        /// <summary>
        /// Does nothing here, where Unity combines the root's child meshes for static batching.
        /// </summary>
        public static void Combine(GameObject staticBatchRoot) { }
    }
}
