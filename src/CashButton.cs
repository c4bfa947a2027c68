/*
 * Shows one currency's icon and amount on a button. SetUIObject resolves the image and text from
 * the inventory slots before the base setup runs. SetCash then looks up the icon path for a
 * currency id and gets its sprite through a static cache shared by every instance, so each icon
 * prefab is read once per process.
 */
using System.Collections.Generic;
using Chiji.Game.Data;
using SA.Common;
using UnityEngine;
using UnityEngine.UI;

public class CashButton : UIBase<CashButton> {
	private Image cashItemImg;
	private Text  numText;
	protected override void SetUIObject (){
		cashItemImg  = inventory.GetComponent<Image>((int)EWidget.cashIcon, false);
		numText = inventory.GetComponent<Text>((int)EWidget.cashNum, false);


		base.SetUIObject ();
	}

	/// <summary>
	/// Needs SetUIObject to have run first. The amount is printed as a plain integer, so 1500 shows
	/// as 1500.
	/// </summary>
	public void SetCash(int rid,int num){
		var iconPath = StaticDataManager.instance.getCashItem(rid).Icon;

        cashItemImg.sprite = GetItemSprite(iconPath);
		numText.text = num.ToString();
	}
	private enum EWidget {
		cashIcon  = 0,
		cashNum = 1,
	};

	/// <summary>
	/// Static cache from icon path to sprite. Only successful loads are stored, so a path whose
	/// prefab or SpriteRenderer is missing is tried again on every call and returns null.
	/// </summary>
	private static Dictionary<string, Sprite> cashDic = new Dictionary<string, Sprite>();
	private static Sprite GetItemSprite(string Iconstr)
	{
		if (cashDic.ContainsKey(Iconstr))
		{
			return cashDic[Iconstr];
		}
		else
		{
			GameObject go = SA.Common.ResourceManager.instance.GetPrefab(Iconstr, false);
			if (go != null)
			{
				SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
				if (sr != null)
				{
					cashDic.Add(Iconstr,sr.sprite);
					return sr.sprite;
				}
			}
		}
		return null;
	}
	
}
