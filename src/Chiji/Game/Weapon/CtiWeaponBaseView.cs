/*
 * Runs on a weapon model object. Awake fills any attachment point left unset by looking for a
 * child transform by name, and caches the Animator, material changer, collider and first child
 * MeshRenderer. The other methods are thin wrappers over those components, and each does nothing
 * when its component is missing.
 */
using UnityEngine;

namespace Chiji.Game.Weapon
{
    public class CtiWeaponBaseView : MonoBehaviour
    {
        public Transform mFirePoint;
        public Transform mMuzzlePoint;
        public Transform mSmokePoint;
        public Transform mShellPoint;
        public Transform mOtherHandPoint;
        public Transform mScope;
        public Transform mSliencer;
        public Transform mWoba;
        public Transform mMagazine;
        protected Animator mWeaponAnim;
        private Collider mCollider;
        private CtiMaterialChange mMaterialChange;
        public MeshRenderer mRenderer;

        private void Awake()
        {
            if (mFirePoint == null)
            {
                // A name without a slash searches only immediate children, and the result is null
                // if no child has that name.
                mFirePoint = this.transform.Find("firepoint");
            }
            if (mMuzzlePoint == null)
            {
                mMuzzlePoint = this.transform.Find("muzzlepoint");
            }
            if (mSmokePoint == null)
            {
                mSmokePoint = this.transform.Find("smokepoint");
            }
            if (mShellPoint == null)
            {
                mShellPoint = this.transform.Find("shellpoint");
            }
            if (mWeaponAnim == null)
            {
                mWeaponAnim = this.gameObject.GetComponent<Animator>();
            }
            if (mMaterialChange == null)
            {
                mMaterialChange = this.gameObject.GetComponent<CtiMaterialChange>();
            }
            // Unlike the fields above, these two are always fetched again, which replaces any
            // mRenderer assigned in the inspector.
            mCollider = this.gameObject.GetComponent<Collider>();
            mRenderer = gameObject.GetComponentInChildren<MeshRenderer>();
        }

        /// <summary>
        /// If Awake found no Animator, each call tries again and plays only once one is found.
        /// </summary>
        public void PlayAnimator(string animName)
        {
            if (mWeaponAnim == null)
            {
                if (gameObject == null)
                {
                    return;
                }
                mWeaponAnim = gameObject.GetComponent<Animator>();
                if (mWeaponAnim != null)
                {
                    mWeaponAnim.Play(animName);
                }
            }
            else
            {
                mWeaponAnim.Play(animName);
            }
        }

        public void SetCollsion(bool bTrue)
        {
            if (mCollider != null)
            {
                mCollider.enabled = bTrue;
            }
        }

        /// <summary>
        /// Passing true includes inactive children. Every renderer object is moved to layer 25 when
        /// bWeapon is true and to layer 29 otherwise.
        /// </summary>
        public void ChangeLayer(bool bWeapon)
        {
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                if (bWeapon)
                {
                    renderers[i].gameObject.layer = 25;
                }
                else
                {
                    renderers[i].gameObject.layer = 29;
                }
            }
        }

        /// <summary>
        /// Unity destroys the object after the current update loop, not right away, so the object
        /// can still be used during this frame.
        /// </summary>
        public void Remove()
        {
            Destroy(gameObject);
        }

        public void ChangeMaterial(CtiMaterialChange.E_STATE eState)
        {
            if (mMaterialChange != null)
            {
                mMaterialChange.ChangeMaterial(eState);
            }
        }
    }
}
