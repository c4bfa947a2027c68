/*
 * One teammate card, either filled with a player's name and tip badges or left empty with a shadow
 * and an add button. The add button opens the friend panel only while the local player has lobby
 * status.
 */
using Chiji.cache.proxy_model;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Io.Dranonix.ChijiProtocol.Pb;
using io.dranonix.chiji_protocol;

public class TeamMateComponent : UIComponent
{
    private enum EWidget
    {
        TeamMate,
        Name,
        AddPlayer,
        Contain,
        TitleContain,
    };

    private TeamTipComponet tip;
    private UnityEngine.UI.Text nameText;
    private UnityEngine.GameObject title;
    private UnityEngine.GameObject Shadow;
    private UnityEngine.GameObject addBtn;

    protected override bool Init()
    {
        GameObjectInventory inventory = this.gameObject.GetComponent<GameObjectInventory>();
        Shadow = inventory.Get((int)EWidget.TeamMate);
        nameText = inventory.GetComponent<UnityEngine.UI.Text>((int)EWidget.Name);
        addBtn = inventory.Get((int)EWidget.AddPlayer);
        UIEventListener.Get(addBtn).SetEvent(UIEventType.PointerClick, AddPlayer);
        tip = inventory.AddComponent<TeamTipComponet>((int)EWidget.Contain);
        tip.Initialize(m_window);
        title = inventory.Get((int)EWidget.TitleContain);
        return base.Init();
    }

    /// <summary>
    /// A null teammate shows the empty state with the add button; otherwise the name and the tip
    /// badges are filled from the given player.
    /// </summary>
    public void Refress(TeamPlayer teamMate)
    {
        if (teamMate == null)
        {
            tip.SetActive(false);
            title.SetActive(false);
            Shadow.SetActive(true);
            addBtn.SetActive(true);
        }
        else
        {
            addBtn.SetActive(false);
            Shadow.SetActive(false);
            tip.SetActive(true);
            title.SetActive(true);
            nameText.text = teamMate.name;
            tip.Refress(teamMate);
        }
    }

    /// <summary>
    /// Outside lobby status a message box is shown and nothing else happens; otherwise two events
    /// open the friend panel and its open flag is set.
    /// </summary>
    private void AddPlayer(UIEvent obj)
    {
        io.dranonix.chiji_protocol.PlayerGameStatus status = (io.dranonix.chiji_protocol.PlayerGameStatus)ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().status;
        if (status != PlayerGameStatus.LOBBY)
        {
            MessageBox.Show(19059, 18030);
            return;
        }

        EventManager.instance.BroadCast(EventID.FriendPanelOpen);
        EventManager.instance.BroadCast(EventID.EVT_OPEN_FRIEND_PANEL);
        FriendRootPanel.isOpen = true;
    }
}
