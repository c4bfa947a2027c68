/*
 * Supplies display objects for the character showcase. Each hero's show prefab is loaded once per
 * instance and cached by id. The showcase camera is created from a fixed prefab path and tagged,
 * so the static EnableUIShowCamera can find it by tag later. Show and Destroy act on the camera
 * this instance created most recently.
 */
using System;
using System.Collections.Generic;
using io.dranonix.chiji.fbs;
using SA.Common;
using UnityEngine;

public class ShowCharacter{
	private Camera mCamera;

	public string msCharacterShowCameraRoot = "Exporter/Common/Character/showRoot";

	private Dictionary<int,GameObject> heroObjDic = new Dictionary<int, GameObject>();

	/// <summary>
	/// Returns what GetPrefab gave for the hero's show prefab. Ids with no agent data or no art
	/// entry return null and are not cached, so they are looked up again on every call.
	/// </summary>
	public GameObject CreateObject(int heroId){
		if(heroObjDic.ContainsKey(heroId)){
			return heroObjDic[heroId];
		}else{
			Agent heroData= Chiji.Game.Data.StaticDataManager.instance.getAgent (heroId);
            if (heroData.ByteBuffer!=null){
                if (heroData.Art.HasValue)
                {
                    GameObject heroShowObj = SA.Common.ResourceManager.instance.GetPrefab(heroData.Art.Value.ShowPrefab,false);
                    heroObjDic.Add(heroId,heroShowObj);
                    return heroObjDic[heroId];
                }
            }
			return null;
		}
	}
	public  GameObject CreateCamera(out Camera cameraParam){
		if (mCamera != null)
		{
			UnityEngine.Object.Destroy(mCamera);
		}
		UnityEngine.Object objPrefab = ResourceManager.instance.GetPrefab(msCharacterShowCameraRoot, false);
		GameObject goCamera = UnityEngine.Object.Instantiate(objPrefab) as GameObject;
		mCamera = goCamera.GetComponentInChildren<Camera>();
		// This tag is what EnableUIShowCamera searches for.
		mCamera.tag = "UIShowRoot";
		cameraParam = mCamera;
		return goCamera;
	}

	public static void EnableUIShowCamera(bool able)
	{
		// FindWithTag returns a single tagged object, and the camera must be on that object
		// itself. If it has no Camera, nothing changes.
		GameObject goUIShowRoot = GameObject.FindWithTag("UIShowRoot");
		if(null == goUIShowRoot)
		{
			return;
		}	
		Camera uiCam = goUIShowRoot.GetComponent<Camera>();
		if(null == uiCam)
		{
			return;
		}
		uiCam.enabled = able;
	}

	public void Show(bool bShow) {
		if (mCamera != null)
		{
			mCamera.enabled = bShow;
		}
	}
	
	public void Destroy() {
		// Clears the cache without destroying the prefabs it held.
		heroObjDic.Clear();
		if (mCamera != null)
		{
			UnityEngine.Object.Destroy(mCamera);
		}
	}
}
