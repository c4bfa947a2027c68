/*
 * Shows a red point until the root is clicked once. The click is stored in PlayerPrefs under the
 * GameObject's name, so it persists between sessions and objects with the same name share one
 * flag.
 */
using Chiji.Gameplay.UI;
using UnityEngine;
using UnityEngine.UI;

public class HeroRoot : UIBase<HeroRoot>
{
    enum EWidget
    {
        RedPoint,

    }

    private GameObject redPoint;

    protected override void SetUIObject()
    {
        redPoint = inventory.Get((int) EWidget.RedPoint);

        RedPointControl();
        base.SetUIObject();
    }

    public void ClickRoot() 
    {
        SetRedPoint();
        RedPointControl();
    }

    private void RedPointControl()
    {
        redPoint.SetActive(!CheckRedPoint ());
    }

    private void SetRedPoint()
    {
        PlayerPrefs.SetInt(gameObject.name, 1);
    }

    private bool CheckRedPoint()
    {
        return PlayerPrefs.GetInt(gameObject.name) == 1;
    }
}
