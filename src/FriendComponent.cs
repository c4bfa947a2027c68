/*
 * Displays a player's portrait, country flag, status and name. Init finds the widgets by EWidget
 * index and adds a FriendStateComponent to the status widget. Refress copies a Friend into these
 * widgets and is called by the list cells.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Io.Dranonix.ChijiProtocol.Pb;

public class FriendComponent : UIComponent {

    enum EWidget
    {
        HeadShot,Country,State,Name,HeadShotFemale
    }

    Image headshotMale;
    Image country;
    FriendStateComponent state;
    Text nameText;
    Image headshotFemale;

    protected override bool Init()
    {
        GameObjectInventory inventory = gameObject.GetComponent<GameObjectInventory>();
        headshotMale = inventory.GetComponent<Image>((int)EWidget.HeadShot);
        country = inventory.GetComponent<Image>((int)EWidget.Country);

        state = inventory.AddComponent<FriendStateComponent>((int)EWidget.State);
        state.Initialize(m_window);

        nameText = inventory.GetComponent<Text>((int)EWidget.Name);
        headshotFemale = inventory.GetComponent<Image>((int)EWidget.HeadShotFemale);
        return base.Init();
    }
    //刷新界面
    public void Refress(Friend friend)
    {
        // Gender 0 shows the male portrait and any other value shows the female one, so exactly
        // one of the two is active afterwards.
        bool male = friend.gender == 0;
        if (male)
        {
            headshotMale.gameObject.SetActive(true);
            headshotFemale.gameObject.SetActive(false);
        }
        else
        {
            headshotMale.gameObject.SetActive(false);
            headshotFemale.gameObject.SetActive(true);
        }
        country.sprite = friend.country;
        state.RefressState(friend.state);
        nameText.text = friend.name;
    }
    
}
