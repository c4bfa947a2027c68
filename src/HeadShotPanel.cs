/*
 * Shows the local player's avatar icon and nickname, read from the player proxy model once during
 * Init. Gender 0 selects the male icon, and any other value selects the female icon.
 */
using UnityEngine;
using Chiji.Gameplay.UI;
using UnityEngine.UI;

public class HeadShotPanel : UIComponent
{
    enum EWidget
    {
        MaleIcon = 0,
        FemaleIcon,
        NameText
    }
    GameObject male;
    GameObject female;
    Text nameText;
    protected override bool Init()
    {
        GameObjectInventory inventory = this.gameObject.GetComponent<GameObjectInventory>();
        female = inventory.Get((int)EWidget.FemaleIcon);
        male = inventory.Get((int)EWidget.MaleIcon);
        nameText = inventory.GetComponent<Text>((int)EWidget.NameText);
        SetHeadShot();
        return base.Init();
    }
    void SetHeadShot()
    {
        // Afterwards exactly one of the two icons is active.
        var sex =Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().gender==0;
        if (sex)
        {

            male.SetActive(true);
            female.SetActive(false);
        }
        else
        {

            male.SetActive(false);
            female.SetActive(true);
        }
        nameText.text = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().nickname;
    }
}
