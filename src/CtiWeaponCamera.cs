/*
 * Pairs a weapon camera and its child renderer with the scene's main camera. Awake copies the main
 * camera's far plane, records its field of view, and starts with both the weapon camera and the
 * renderer off. Toogle switches both together and sets the battle camera's view to mfFov or back
 * to the recorded default.
 */
using UnityEngine;

public class CtiWeaponCamera : MonoBehaviour
{
    private Camera mMainCamera;
    private Camera mWeaponCamera;
    private Renderer mRenderer;

    public float mfFov;
    private float mfDefaultFov;

    /// <summary>
    /// Needs a camera tagged MainCamera, a Camera on this object and a Renderer here or on a child.
    /// </summary>
    private void Awake()
    {
        mMainCamera = Camera.main;
        mWeaponCamera = this.gameObject.GetComponent<Camera>();
        mWeaponCamera.farClipPlane = mMainCamera.farClipPlane;
        mRenderer = this.gameObject.GetComponentInChildren<Renderer>();
        mWeaponCamera.enabled = false;

        mRenderer.enabled = false;
        mfDefaultFov = mMainCamera.fieldOfView;
    }

    public void Toogle(bool bWeapon)
    {
        Debug.Log("Weapon Aim: " + bWeapon);
        mWeaponCamera.enabled = bWeapon;
        if (Singleton<CameraSystem>.instance.battleCamera != null)
        {
            if (bWeapon)
            {
                Singleton<CameraSystem>.instance.battleCamera.SetFieldOfView(mfFov);
            }
            else
            {
                Singleton<CameraSystem>.instance.battleCamera.SetFieldOfView(mfDefaultFov);
            }
        }
        mRenderer.enabled = bWeapon;
    }
}
