/*
 * Displays one of three status badges (online, offline, busy) for a friend entry. Init looks up
 * the three child objects by inventory index. It registers each badge's LocalizationText with the
 * owning window so the badge is localized along with the window. RefressState shows the component
 * and exactly one badge for a known state, hides the whole component for None, and leaves
 * everything unchanged for any other value.
 */
using UnityEngine;
using Chiji.Gameplay.UI;

public class FriendStateComponent : UIComponent
{
    enum EWidget
    {
        Online = 0,
        Offline,
        Bussy
    }
    GameObject online ;
    GameObject offline ;
    GameObject bussy ;
   
    protected override bool Init()
    {
        GameObjectInventory inventory = this.gameObject.GetComponent<GameObjectInventory>();
        online = inventory.Get((int)EWidget.Online);
        LocalizationText txtOnline = online.GetComponentInChildren<LocalizationText>();
        txtOnline.Initialize(m_window);
        m_window.AddLocalizationWidget(txtOnline);
        offline = inventory.Get((int)EWidget.Offline);
        LocalizationText txtOffLine = offline.GetComponentInChildren<LocalizationText>();
        txtOffLine.Initialize(m_window);
        m_window.AddLocalizationWidget(txtOffLine);
        bussy = inventory.Get((int)EWidget.Bussy);
        LocalizationText txtOBussy = bussy.GetComponentInChildren<LocalizationText>();
        txtOBussy.Initialize(m_window);
        m_window.AddLocalizationWidget(txtOBussy);

        return base.Init();
    }
    public void RefressState(Friend.FriendState state)
    {
        switch (state)
        {
            case Friend.FriendState.online:
                // All three children are set together, so a previous state's badge does not stay
                // visible alongside the new one.
                base.SetActive(true);
                online.SetActive(true);
                offline.SetActive(false);
                bussy.SetActive(false);
                break;
            case Friend.FriendState.offline:
                base.SetActive(true);
                online.SetActive(false);
                offline.SetActive(true);
                bussy.SetActive(false);
                break;
            case Friend.FriendState.bussy:
                base.SetActive(true);
                online.SetActive(false);
                offline.SetActive(false);
                bussy.SetActive(true);
                break;
            case Friend.FriendState.None:
                // Only the component is hidden; the badges keep their previous on or off state.
                base.SetActive(false);
                break;
            default:
                break;
        }
    }
}
