/*
 * Applies one of three graphics presets to the scene's terrain, its main light and the global
 * QualitySettings, and sets the main camera's far clip plane to match. Awake applies the preset
 * stored in GameSettings as soon as the object loads, and also sets the screen resolution through
 * SystemUtility. Start then registers this component as CameraSystem.mSceneQuality.
 * SetCameraQuality reads the current setting again each time it is called.
 */
using System;

public class SceneQuality : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Optional. When unassigned, the presets skip all terrain settings.
    /// </summary>
    public UnityEngine.Terrain mTerrain;

    /// <summary>
    /// Optional. When unassigned, the presets skip all light settings.
    /// </summary>
    public UnityEngine.Light mLight;

    private void Awake()
    {
        this.ChangeQuality(Singleton<GameSettings>.instance.Quality);
    }

    private void Start()
    {
        Singleton<CameraSystem>.instance.mSceneQuality = this;
    }

    /// <summary>
    /// A value other than High, Middle or Low changes only the resolution.
    /// </summary>
    private void ChangeQuality(EQuality qq)
    {
        SystemUtility.SetResolution(qq);
        switch (qq)
        {
            case EQuality.High:
                if ((UnityEngine.Object)this.mTerrain != (UnityEngine.Object)null)
                {
                    // A higher heightmapPixelError gives coarser terrain meshes: 20 here, 30 on
                    // Middle and 40 on Low. Detail density and distance drop with it (1/120,
                    // 0.8/100, 0.7/80).
                    this.mTerrain.heightmapPixelError = 20f;
                    this.mTerrain.detailObjectDensity = 1f;
                    this.mTerrain.detailObjectDistance = 120f;
                    // Flush makes the changed terrain settings take effect.
                    this.mTerrain.Flush();
                }
                if ((UnityEngine.Object)this.mLight != (UnityEngine.Object)null)
                {
                    this.mLight.enabled = true;
                    this.mLight.shadows = UnityEngine.LightShadows.Hard;
                    // High gives hard shadows and lights five layers. Middle keeps the light but
                    // drops shadows and lights only Player and Enemy. Low switches the light off.
                    this.mLight.cullingMask = UnityEngine.LayerMask.GetMask("Player", "Enemy", "Default", "Vehicle", "Weapon");
                }
                UnityEngine.QualitySettings.anisotropicFiltering = UnityEngine.AnisotropicFiltering.Enable;
                UnityEngine.QualitySettings.lodBias = 1f;
                UnityEngine.QualitySettings.blendWeights = UnityEngine.BlendWeights.FourBones;
                // 0 keeps full-size textures. Low uses 1, which skips the top mip level and halves
                // texture size.
                UnityEngine.QualitySettings.masterTextureLimit = 0;
                break;
            case EQuality.Middle:
                if ((UnityEngine.Object)this.mTerrain != (UnityEngine.Object)null)
                {
                    this.mTerrain.heightmapPixelError = 30f;
                    this.mTerrain.detailObjectDensity = 0.8f;
                    this.mTerrain.detailObjectDistance = 100f;
                    this.mTerrain.Flush();
                }
                if ((UnityEngine.Object)this.mLight != (UnityEngine.Object)null)
                {
                    this.mLight.enabled = true;
                    this.mLight.shadows = UnityEngine.LightShadows.None;
                    this.mLight.cullingMask = UnityEngine.LayerMask.GetMask("Player", "Enemy");
                }
                UnityEngine.QualitySettings.anisotropicFiltering = UnityEngine.AnisotropicFiltering.Enable;
                UnityEngine.QualitySettings.lodBias = 0.8f;
                UnityEngine.QualitySettings.blendWeights = UnityEngine.BlendWeights.FourBones;
                UnityEngine.QualitySettings.masterTextureLimit = 0;
                break;
            case EQuality.Low:
                if ((UnityEngine.Object)this.mTerrain != (UnityEngine.Object)null)
                {
                    this.mTerrain.heightmapPixelError = 40f;
                    this.mTerrain.detailObjectDensity = 0.7f;
                    this.mTerrain.detailObjectDistance = 80f;
                    this.mTerrain.Flush();
                }
                if ((UnityEngine.Object)this.mLight != (UnityEngine.Object)null)
                {
                    this.mLight.enabled = false;
                }
                UnityEngine.QualitySettings.anisotropicFiltering = UnityEngine.AnisotropicFiltering.Disable;
                UnityEngine.QualitySettings.lodBias = 0.7f;
                UnityEngine.QualitySettings.blendWeights = UnityEngine.BlendWeights.TwoBones;
                UnityEngine.QualitySettings.masterTextureLimit = 1;
                break;
        }
    }

    public void SetCameraQuality()
    {
        // Does nothing when there is no camera tagged MainCamera.
        if ((UnityEngine.Object)UnityEngine.Camera.main != (UnityEngine.Object)null)
        {
            // Far clip distance per preset is 600, 500 and 360 units.
            switch (Singleton<GameSettings>.instance.Quality)
            {
                case EQuality.High:
                    UnityEngine.Camera.main.farClipPlane = 600f;
                    break;
                case EQuality.Middle:
                    UnityEngine.Camera.main.farClipPlane = 500f;
                    break;
                case EQuality.Low:
                    UnityEngine.Camera.main.farClipPlane = 360f;
                    break;
            }
        }
    }
}
