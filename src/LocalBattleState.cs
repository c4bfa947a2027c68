/*
 * Loads the town scene on entry and then spawns one character prefab at the origin, unrotated and
 * at unit scale; exiting closes all UI windows.
 */
using Chiji.Gameplay.UI;
using UnityEngine;
using Calrorel.Network;

public class LocalBattleState : State {
	public override void OnEnter() {
		MonoSingleton<Chiji.Game.CtiLoadingManager>.instance.LoadScene("chiji_town", OnSceneLoaded);
	}

	public override void OnExit() {
		Singleton<UIWindowManager>.instance.CloseAllWindow();
	}

	void OnSceneLoaded(){
		var asset = "Exporter/Common/Character/Survival_03";
		var content = Singleton<SA.Common.ResourceManager>.instance.GetPrefab(asset, false);

		// The object has no parent, so its local transform values are its world values.
		var civil = GameObject.Instantiate(content) as GameObject;
		civil.transform.localPosition = Vector3.zero;
		civil.transform.localEulerAngles = Vector3.zero;
		civil.transform.localScale = Vector3.one;
	}
}
