/*
 * Gives this camera an underwater look whenever it drops below the configured swim height, and
 * restores the scene look when it rises. Start saves the global fog and skybox settings and the
 * camera background. Update checks the height every frame. SetUnderWater writes settings only when
 * the state flips.
 */
using UnityEngine;
using Chiji;
using Chiji.Game;
using Chiji.Sound;
using Chiji.Game.Player;
using Chiji.Gameplay;
using Chiji.Game.Entity;
using Chiji.Util;
using Chiji.Game.Data;

public class UnderWaterEffect : MonoBehaviour
{
    bool defaultFog;
    Color defaultFogColor;
    float defaultFogDensity;
    Material defaultSkybox;
    FogMode defaultFogMode;
    Material noSkybox;
    bool bUnderWater = false;
    Color cameraDefaultColor;
    Camera maincamera;
    public Color underwaterColor = new Color(0.23F, 0.6F, 0.6F, 0.6F);
    /// <summary>
    /// 23 applies only until Start replaces it with the configured SwimHeight.
    /// </summary>
    float underwaterLevel = 23.0f;

    void Start()
    {
        underwaterLevel = StaticDataManager.instance.GetFightSceneConfig().SwimHeight;
        maincamera = this.gameObject.GetComponent<Camera>();
        defaultFog = RenderSettings.fog;
        defaultFogColor = RenderSettings.fogColor;
        defaultFogDensity = RenderSettings.fogDensity;
        defaultSkybox = RenderSettings.skybox;
        defaultFogMode = RenderSettings.fogMode;
        cameraDefaultColor = maincamera.backgroundColor;
    }

    void Update()
    {
        // The comparison is strict, so a camera exactly at water level counts as above water.
        if (this.transform.position.y < underwaterLevel)
        {
            SetUnderWater(true);
        }
        else
        {
            SetUnderWater(false);
        }
    }
    void SetUnderWater(bool underwater)
    {
        // The early return keeps RenderSettings from being rewritten every frame while the state
        // is unchanged.
        if (underwater == bUnderWater)
        {
            return;
        }
        bUnderWater = underwater;
        if (bUnderWater)
        {
            RenderSettings.fog = true;
            RenderSettings.fogColor = underwaterColor;
            RenderSettings.fogDensity = 0.02f;
            RenderSettings.skybox = noSkybox;
            // Exponential fog at density 0.02 replaces the saved mode until the camera rises
            // again.
            RenderSettings.fogMode = FogMode.Exponential;
            maincamera.backgroundColor = underwaterColor;
        }
        else
        {
            // Restores the values saved in Start, so any fog changes made elsewhere while
            // underwater are overwritten.
            RenderSettings.fog = defaultFog;
            RenderSettings.fogColor = defaultFogColor;
            RenderSettings.fogDensity = defaultFogDensity;
            RenderSettings.skybox = defaultSkybox;
            RenderSettings.fogMode = defaultFogMode;
            maincamera.backgroundColor = cameraDefaultColor;
        }
    }

}
