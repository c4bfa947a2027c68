/*
 * Keeps a registry of art records keyed by id and a pool of created objects keyed by id and
 * gender. PopFromPool reuses a pooled object or instantiates the id's male or female prefab.
 * PushIntoPool detaches and deactivates an object and stacks it for reuse. An id must be added
 * through AddToRidMap before objects can be created for it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CtiAvatarPlayerManager : Singleton<CtiAvatarPlayerManager> {
    Dictionary<int, io.dranonix.chiji.fbs.BackpackArt> mAvatarRidMap = new Dictionary<int, io.dranonix.chiji.fbs.BackpackArt>();
    Dictionary<int, Stack<GameObject>> mAvatarPool = new Dictionary<int, Stack<GameObject>>();

    public bool CheckAvatarRid(int rid)
    {
        return mAvatarRidMap.ContainsKey(rid);
    }

    /// <summary>
    /// Unregistered ids report true, so callers leave the slot's default object alone for them.
    /// </summary>
    public bool GetRetain(int rid)
    {
		if(mAvatarRidMap.ContainsKey(rid))
		{
			return mAvatarRidMap[rid].Retain == 1;
		}
		return true;
    }

    public void AddToRidMap(int rid, io.dranonix.chiji.fbs.BackpackArt info)
    {
        // Duplicates are logged and ignored, and the first record stays in place.
        if(mAvatarRidMap.ContainsKey(rid))
        {
            Debug.LogError("Already Have Avatar Rid: " + rid);
            return;
        }
        mAvatarRidMap.Add(rid, info);
    }

    public void PushIntoPool(int rid, bool bGender, GameObject obj)
    {
        int iGID = Rid2GenderId(rid, bGender);
        if(!mAvatarPool.ContainsKey(iGID))
        {
            mAvatarPool.Add(iGID, new Stack<GameObject>());
        }
        // Detaching from the wearer keeps the pooled object alive if the character is destroyed.
        obj.transform.parent = null;
        obj.SetActive(false);
        mAvatarPool[iGID].Push(obj);
    }

    public GameObject PopFromPool(int rid, bool bGender)
    {
        int iGID = Rid2GenderId(rid, bGender);
        if(mAvatarPool.ContainsKey(iGID) && mAvatarPool[iGID].Count > 0)
        {
            return mAvatarPool[iGID].Pop();
        }
        return CreateAvatarItem(rid, bGender);
    }

    /// <summary>
    /// This only forgets the pooled references; the objects themselves are not destroyed here.
    /// </summary>
    public void Clear()
    {
        mAvatarPool.Clear();
    }
    
    GameObject CreateAvatarItem(int rid, bool bMale)
    {
        io.dranonix.chiji.fbs.BackpackArt info = new io.dranonix.chiji.fbs.BackpackArt();
        if(mAvatarRidMap.TryGetValue(rid, out info))
        {
            string strRes = bMale ? info.PrefebA : info.PrefebB;
            GameObject gPref = SA.Common.ResourceManager.instance.GetPrefab(strRes, true);
            if(gPref != null)
            {
                var obj = GameObject.Instantiate(gPref) as GameObject;
                return obj;
            }
        }
        // Returns null for an unregistered id or a missing prefab, and Wear then logs a warning.
        return null;
    }

    int Rid2GenderId(int rid, bool bMale)
    {
        // For example, rid 37 gives 371 for male and 372 for female, so the two genders use
        // separate stacks.
        return rid * 10 + (bMale ? 1 : 2);
    }

    int GenderId2Rid(int genderId)
    {
        return genderId / 10;
    }

}
