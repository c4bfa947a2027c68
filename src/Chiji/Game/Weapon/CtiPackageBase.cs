/*
 * Scene object for a package item, either an air-supply drop or a death package, as set by its
 * CtiPackageData. Spawn caches the data's assets, instantiates the model once and reuses it on
 * later spawns, and for air supply finds the "jiangluosan" child. DropDownPackage moves the model
 * with a linear DOTween tween. Air supply falls over the given duration and hides that child when
 * it lands, while other packages slide at a speed set by distance. Remove destroys the model.
 */
using UnityEngine;
using DG.Tweening;

namespace Chiji.Game.Weapon
{
    public class CtiPackageBase : ItemEntity
    {
        protected CtiPackageData    mPackageData;
        private GameObject          mObj;
        private GameObject          mJiangluosan;
        private Tweener             mTweener;
        /// <summary>
        /// Added to the landing height so an air drop ends this far above endPos; an endPos y of 3
        /// gives a target y of 4.
        /// </summary>
        public static readonly float mfAirDropHalfSize = 1.0f;

        public CtiPackageBase()
        {
        }

        public override void Spawn(int uid, ItemData wpData, Vector3 pos)
        {
            mPackageData = (CtiPackageData) wpData;
            mPackageData.Precache();
            SetModel(uid, pos);
            if (mPackageData.mePackageType == CtiPackageData.E_TYPE.E_AIRSUPPLY)
            {
                // The first spawn looks the child up and keeps it; later spawns re-enable it,
                // since landing hides it.
                if (mJiangluosan == null)
                {
                    var tr = mObj.transform.Find("jiangluosan");
                    mJiangluosan = tr.gameObject;
                }
                else
                {
                    mJiangluosan.SetActive(true);
                }
            }
        }

        public override void Remove()
        {
            if (mObj != null)
            {
                GameObject.Destroy(mObj);
            }
            base.Remove();
        }

        private void SetModel(int uid, Vector3 pos)
        {
            // Keeps one model per entity: later calls only re-show, move and rebind the existing
            // wrapper.
            if ( mObj == null )
            {
                mObj = GameObject.Instantiate(mPackageData.GetModelPrefab(), pos, Quaternion.identity);
                mWrapper = mObj.AddComponent<ItemSpawnWrapper>();
                mWrapper.uid = uid;
                mWrapper.SetEntity( this );
            }
            else
            {
                mObj.SetActive(true);
                mObj.transform.position = pos;

                mWrapper.uid = uid;
                mWrapper.SetEntity(this);
            }
        }

        public void DropDownPackage(Vector3 startPos, Vector3 endPos, float duration)
        {
            if (mPackageData.mePackageType == CtiPackageData.E_TYPE.E_AIRSUPPLY)
            {
                if (mObj != null)
                {
                    // Kill(false) stops a running tween without jumping it to its end, so the new
                    // drop starts cleanly from startPos.
                    if ( mTweener != null )
                        mTweener.Kill(false);

                    mObj.transform.position = startPos;
                    endPos.y += mfAirDropHalfSize;
                    mTweener = mObj.transform.DOMove( endPos, duration).SetEase(Ease.Linear).OnComplete(OnCompleteAirSupply);
                }
            }
            else
            {
                float dis = Vector3.Distance(endPos, startPos);
                // Non-air packages within 0.1 units of the target are not moved at all.
                if( dis < 0.1f )
                {
                    return;
                }
                if (mObj != null)
                {
                    if (mTweener != null)
                        mTweener.Kill(false);

                    mObj.transform.position = startPos;

                    // The passed duration is replaced by 0.2 per unit, so a 5-unit slide takes 1
                    // second.
                    duration = dis * 0.2f;
                    mTweener = mObj.transform.DOMove(endPos, duration).SetEase(Ease.Linear);
                }
            }
        }

        public override void OnUse(int uid, Vector3 pos)
        {
            mObj.SetActive(true);
            if (mJiangluosan != null)
            {
                mJiangluosan.SetActive(true);
            }
            mObj.transform.position = pos;
            base.OnUse(uid, pos);
        }

        public override void UnUse()
        {
            mObj.SetActive(false);
            base.UnUse();
        }

        public void OnCompleteAirSupply()
        {
            if (mJiangluosan != null)
            {
                mJiangluosan.SetActive(false);
            }
        }
    }
}
