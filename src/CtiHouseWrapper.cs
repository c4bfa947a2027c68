/*
 * Controls which parts of one house are active or rendered, and registers the house with
 * CtiHouseManager for distance-based culling. Awake hands the manager a bounding sphere built from
 * the current position and mfRadius. The manager later calls SetLod, which maps each level onto
 * the item spawn root, the doors and the mesh renderers. SetVisible is a separate switch that also
 * covers the colliders but leaves the doors alone.
 */
using System.Collections.Generic;
using UnityEngine;

public class CtiHouseWrapper : MonoBehaviour
{
    public GameObject mItemSpawnRoot = null;
    public GameObject mColliders = null;
    
    public List<MeshRenderer> mMeshRenderers = new List<MeshRenderer>();
    public List<PhysxDynamicWrapper> mDoorSpawns = new List<PhysxDynamicWrapper>();
    
    public float mfRadius = 1.0f;
    private CtiHouseManager.HouseBoundingSphere mSphere = null;
    private CtiHouseManager.E_LOD meLod = CtiHouseManager.E_LOD.E_LOD_COUNT;

    private void Awake()
    {
        // The position is captured once here, so moving the house later does not move its sphere.
        mSphere = new CtiHouseManager.HouseBoundingSphere(transform.position, mfRadius);
        CtiHouseManager.instance.AddBoundSphere(this, mSphere);
    }

    /// <summary>
    /// Forces the first SetLod call to apply: meLod starts as E_LOD_COUNT, and without this flag an
    /// initial E_LOD_COUNT request would be skipped and nothing would be hidden.
    /// </summary>
    private bool mbInit = true;
    public void SetLod(CtiHouseManager.E_LOD lod)
    {
        if (meLod != lod || mbInit)
        {
            mbInit = false;
            meLod = lod;
            // LOD1 shows everything, LOD2 keeps only the meshes, and any other value hides items,
            // doors and meshes. Colliders are never touched here.
            if (meLod == CtiHouseManager.E_LOD.E_LOD1)
            {
                SetItemSpawnRootVisible(true);
                SetHouseMeshVisible(true);
                SetDoorsVisible(true);
            }
            else if (meLod == CtiHouseManager.E_LOD.E_LOD2)
            {
                SetItemSpawnRootVisible(false);
                SetDoorsVisible(false);
                SetHouseMeshVisible(true);
            }
            else
            {
                SetItemSpawnRootVisible(false);
                SetDoorsVisible(false);
                SetHouseMeshVisible(false);
            }
        }
    }
    public void SetColliderVisible( bool bVisible )
    {
        if ( null != mColliders && mColliders.activeSelf != bVisible )
        {
            mColliders.SetActive( bVisible );
        }
    }
    public void SetItemSpawnRootVisible(bool bVisible)
    {
        if (null != mItemSpawnRoot && mItemSpawnRoot.activeSelf != bVisible)
        {
            mItemSpawnRoot.SetActive(bVisible);
        }
    }
    public void SetHouseMeshVisible(bool bVisible)
    {
        if (null != mMeshRenderers && mMeshRenderers.Count > 0)
        {
            // Null entries are logged with the object's name and skipped, and the loop carries on.
            for (int i = mMeshRenderers.Count, j = 0; j < i; ++j)
            {
                if( null == mMeshRenderers[j] )
                {
                    Debug.Log( "Null Mesh Renderer: " + this.gameObject.name );
                    continue;
                }
                mMeshRenderers[j].enabled = bVisible;
            }
        }
    }
    public void SetDoorsVisible(bool bVisible)
    {
        for (int i = mDoorSpawns.Count, j = 0; j < i; ++j)
        {
            PhysxDynamicWrapper wrapper = mDoorSpawns[j];
            // Only doors whose active state actually changes are toggled, and the door manager is
            // asked to resync a door by its miUid only when that door is being reactivated.
            if (null != wrapper && wrapper.gameObject.activeSelf != bVisible)
            {
                wrapper.gameObject.SetActive(bVisible);
                if (bVisible)
                {
                    CtiDoorManager.instance.SyncDoorStatus(wrapper.miUid);
                }
            }
        }
    }
    public void SetVisible(bool bVisible)
    {
        SetItemSpawnRootVisible(bVisible);
        SetColliderVisible(bVisible);
        SetHouseMeshVisible(bVisible);
    }
    public void OnDrawGizmos()
    {
        // The colour shows the current level in the editor: red for LOD1, green for LOD2 and blue
        // otherwise.
        if (meLod == CtiHouseManager.E_LOD.E_LOD1)
        {
            Gizmos.color = Color.red;
        }
        else if (meLod == CtiHouseManager.E_LOD.E_LOD2)
        {
            Gizmos.color = Color.green;
        }
        else
        {
            Gizmos.color = Color.blue;
        }
        Gizmos.DrawWireSphere(transform.position, mfRadius);
    }
}
