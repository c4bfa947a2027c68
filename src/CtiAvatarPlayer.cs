/*
 * Attaches pooled hat and backpack objects to a character, one per slot, and shows or hides each
 * slot's default object to match. Wear checks the id with the shared CtiAvatarPlayerManager and
 * empties an occupied slot through UnWear. It then takes an object from the manager's pool and
 * parents it under mParents, and UnWear gives it back. The three private arrays are indexed by
 * slot and updated together.
 */
using UnityEngine;

public class CtiAvatarPlayer : MonoBehaviour {
    public enum E_TYPE
    {
        E_HAT,
        E_BACKPACK,
        
        E_MAX,
    }
    
    public Transform[] mParents;
    public GameObject[] mDeactiveGOs;
    public GameObject mBagLines;
    
    /// <summary>
    /// Per-slot state sized by E_MAX; the id and object entries mean something only while the
    /// slot's bool is set.
    /// </summary>
    private bool[] mbWearBools = new bool[(int)E_TYPE.E_MAX];
    private int[] miWearRids = new int[(int)E_TYPE.E_MAX];
    private GameObject[] mgAvatarItems = new GameObject[(int)E_TYPE.E_MAX];

    public GameObject Wear(E_TYPE tt, int rid, bool bMale)
    {
        // An unknown id returns null before the slot is touched, so whatever is already worn stays
        // on.
        if(!Singleton<CtiAvatarPlayerManager>.instance.CheckAvatarRid(rid))
        {
            return null;
        }
        
        int iT = (int)tt;
        if(mbWearBools[iT])
        {
            // Returning the current item first keeps one object per slot; if the pop below then
            // fails, the slot is left empty.
            UnWear(tt, bMale);
        }
        
        GameObject avatarItemObj = Singleton<CtiAvatarPlayerManager>.instance.PopFromPool(rid, bMale);
        if(avatarItemObj != null)
        {
            // mParents needs an entry for every slot; the local transform is reset so the item
            // sits exactly on that anchor.
            avatarItemObj.transform.parent = mParents[iT];
            avatarItemObj.transform.localPosition = Vector3.zero;
            avatarItemObj.transform.localScale = Vector3.one;
            avatarItemObj.transform.localRotation = Quaternion.identity;
            avatarItemObj.SetActive(true);
                        
            mbWearBools[iT] = true;
            miWearRids[iT] = rid;
            mgAvatarItems[iT] = avatarItemObj;
            
            // Items whose Retain flag is 1 leave the slot's default object visible; other items
            // hide it while worn.
            bool retined = Singleton<CtiAvatarPlayerManager>.instance.GetRetain(rid);
            if(!retined && mDeactiveGOs != null && iT < mDeactiveGOs.Length && mDeactiveGOs[iT] != null)
            {
                mDeactiveGOs[iT].SetActive(false);
            }
            if(tt == E_TYPE.E_BACKPACK && mBagLines != null)
            {
                mBagLines.SetActive(true);
            }
        }
        else
        {
            Debug.LogWarning("Can't Wear: " + rid);
        }

        return avatarItemObj;
    }
    
    /// <summary>
    /// Pass the same bMale that Wear used: the pool key depends on it, so a mismatch files the
    /// object under the other gender's stack.
    /// </summary>
    public void UnWear(E_TYPE tt, bool bMale)
    {
        int iT = (int)tt;
        if(mbWearBools[iT])
        {
            mbWearBools[iT] = false;
            int iRid = miWearRids[iT];
            
            Singleton<CtiAvatarPlayerManager>.instance.PushIntoPool(iRid, bMale, mgAvatarItems[iT]);
            mgAvatarItems[iT] = null;
            miWearRids[iT] = 0; 
            
            bool retined = Singleton<CtiAvatarPlayerManager>.instance.GetRetain(iRid);
            if(!retined && mDeactiveGOs != null && iT < mDeactiveGOs.Length && mDeactiveGOs[iT] != null)
            {
                mDeactiveGOs[iT].SetActive(true);
            }
            if(tt == E_TYPE.E_BACKPACK && mBagLines != null)
            {
                mBagLines.SetActive(false);
            }
        }
    }

    public bool GetWeared(E_TYPE ee)
    {
        return mbWearBools[(int)ee];
    }
}
