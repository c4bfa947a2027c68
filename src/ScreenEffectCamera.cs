/*
 * Spawns a pooled blood particle effect at a random spot just in front of the main camera,
 * parented to the camera so it moves with the view.
 */
using System;

public class ScreenEffectCamera : MonoSingleton<ScreenEffectCamera>
{
    private UnityEngine.Camera mCamera;

    public void PlayBloodEffect()
    {
        // Camera.main is looked up once and cached. With no camera the call does nothing.
        if ((UnityEngine.Object)this.mCamera == (UnityEngine.Object)null)
        {
            this.mCamera = UnityEngine.Camera.main;
        }
        if ((UnityEngine.Object)this.mCamera != (UnityEngine.Object)null)
        {
            // Picks a point in the central 30% to 70% band. On a screen 1920 pixels wide, x lies
            // between 576 and 1344. z=1 puts the point one unit in front of the camera.
            float num = UnityEngine.Random.Range((float)UnityEngine.Screen.width * 0.3f, (float)UnityEngine.Screen.width * 0.7f);
            float num2 = UnityEngine.Random.Range((float)UnityEngine.Screen.height * 0.3f, (float)UnityEngine.Screen.height * 0.7f);
            UnityEngine.Vector3 position = this.mCamera.ScreenToWorldPoint(new UnityEngine.Vector3(num, num2, 1f));
            UnityEngine.GameObject gameObject = ObjectPool.Instantiate(Singleton<Chiji.Game.BattlePrefabPreload>.instance.GetPrefab(Chiji.Game.BattlePrefabPreload.E_PREFAB_ID.E_CAMERA_BLOOD), position, UnityEngine.Quaternion.identity, this.mCamera.transform);
            UnityEngine.ParticleSystem component = gameObject.GetComponent<UnityEngine.ParticleSystem>();
            ParticleRemover particleRemover = gameObject.GetComponent<ParticleRemover>();
            if ((UnityEngine.Object)particleRemover == (UnityEngine.Object)null)
            {
                gameObject.AddComponent<ParticleRemover>();
            }
            component.startRotation = UnityEngine.Random.Range(-(float)Math.PI, (float)Math.PI);
        }
    }
}
