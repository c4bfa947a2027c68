/*
 * Plays a vehicle's burning and explosion visuals on transforms set in the inspector. The burning
 * particle system is made from a preloaded prefab on first use and reused after that, with
 * mbBurning turning repeated starts into no-ops. PlayExplosion can spawn the blast and its sound,
 * always applies the wrecked look to the body renderers, and then stops the fire.
 */
using UnityEngine;
using Chiji.Game;
using Chiji.Sound;

public class CtiVehicleEffect : MonoBehaviour
{
    public Transform mCarBodyRoot;
    public Transform mBurningPoint;
    public Transform mSmokePoint;

    private ParticleSystem mBurningEfx = null;
    private bool mbBurning = false;
    public int wheelCount;

    /// <summary>
    /// Two-wheeled vehicles use the motorbike prefab, all others the car prefab; the instance is
    /// parented to mBurningPoint. mbBurning is set even if no prefab was found.
    /// </summary>
    public void PlayBurningEffect()
    {
        if (mbBurning)
        {
            return;
        }
        if (null != mBurningEfx)
        {
            mBurningEfx.gameObject.SetActive(true);
            mBurningEfx.Play();
        }
        else
        {
            BattlePrefabPreload.E_PREFAB_ID id = BattlePrefabPreload.E_PREFAB_ID.E_CAR_BURNING;
            if (wheelCount == 2) id = BattlePrefabPreload.E_PREFAB_ID.E_MOTO_BURNING;
            GameObject objBurning = Singleton<BattlePrefabPreload>.instance.GetPrefab(id);
            if (null != objBurning)
            {
                GameObject burningObject = ObjectPool.Instantiate(objBurning, mBurningPoint.position, mBurningPoint.rotation, mBurningPoint);
                mBurningEfx = burningObject.GetComponent<ParticleSystem>();
                mBurningEfx.Play();
            }
        }
        mbBurning = true;
    }

    /// <summary>
    /// The particle object is kept for reuse and only hidden.
    /// </summary>
    public void StopBurning()
    {
        if (null != mBurningEfx)
        {
            mBurningEfx.Stop();
            mBurningEfx.gameObject.SetActive(false);
        }

        mbBurning = false;
    }

    public void PlayExplosion(bool bPlayEfx)
    {
        if (bPlayEfx)
        {
            GameObject objExplosion = Singleton<BattlePrefabPreload>.instance.GetPrefab(BattlePrefabPreload.E_PREFAB_ID.E_EXPLOSION);
            GameObject explosionObj = ObjectPool.Instantiate(objExplosion, mCarBodyRoot.position, Quaternion.identity);
            // Start values passed by ref to GetSoundInfo, which may overwrite them.
            float fVol = 1.0f;
            float fRange = 50.0f;
            Singleton<BattleSoundClipPreload>.instance.GetSoundInfo(9, ref fVol, ref fRange);
            AudioComponent comp = MonoSingleton<SoundManager>.instance.PlaySoundEx(
                Singleton<BattleSoundClipPreload>.instance.GetAudioClip(BattleSoundClipPreload.E_AUDIO_CLIP_ID.E_EXPLOSION),
                fVol, false, false, explosionObj.transform);
            if( null != comp )
            {
                comp.Set3DMaxDistance(fRange);
            }
        }

        //  染色部套以及痕迹
        Texture broken_decal = Singleton<BattlePrefabPreload>.instance.GetTexture(BattlePrefabPreload.E_TEXTURE_ID.E_BROKENCAR);
        // Reading each renderer's material gives that renderer its own copy in Unity; decal and
        // brightness are applied whether or not the blast played.
        Renderer[] rs = mCarBodyRoot.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < rs.Length; ++i)
        {
            rs[i].material.SetFloat("_Brightness", 2.0f);
            rs[i].material.SetTexture("_Decal", broken_decal);
        }

        // destroy burning
        StopBurning();
    }

}
