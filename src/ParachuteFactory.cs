/*
 * Builds parachute objects from one prefab path. The prefab is loaded on first use and cached, and
 * each CreateParachute call instantiates a new copy, attaches a ParachuteModel, initialises it and
 * then applies the base and decal ids.
 */
using UnityEngine;
using SA.Common.Pattern;
using SA.Common;

public class ParachuteFactory
{
	public string msParachutePrefab = "Exporter/Common/other/jiangluosan_1104";
	private GameObject mPrefab;

	public ParachuteModel CreateParachute(int baseRid,int decalRid)
    {
        var obj = GameObject.Instantiate(GetPrefab());
        var comp = obj.AddComponent<ParachuteModel>();
        comp.Init();
		comp.SetParachute(baseRid, decalRid);
		return comp;
    }

    private GameObject GetPrefab()
    { 
        if(mPrefab == null)
        {
            mPrefab = ResourceManager.instance.GetPrefab(msParachutePrefab, false);
        }
        return mPrefab;
    }
}
