/*
 * On Awake, combines the children of each listed root object for static batching, skipping null
 * entries.
 */
using System.Collections.Generic;
using UnityEngine;

public class StaticBatchScene : MonoBehaviour {
    public List<GameObject> mBatchObjs = new List<GameObject>();

    void Awake ()
    {
        for (int i = 0; i < mBatchObjs.Count; ++i)
        {
            if(mBatchObjs[i] != null)
                StaticBatchingUtility.Combine(mBatchObjs[i]);
        }
	}
}
