/*
 * Card for the local player. The name is read from the team container once in Init, while Refress
 * only passes the current local player to the tip component, so a later name change does not
 * appear here.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine.UI;

public class PlayerOneComponent : UIComponent
{
    private enum EWidget
    {
        Name,
        Contain,
    };

    private TeamTipComponet tip;
    private Text nameText;

    protected override bool Init()
    {
        GameObjectInventory inventory = this.gameObject.GetComponent<GameObjectInventory>();
        nameText = inventory.GetComponent<Text>((int)EWidget.Name);
        tip = inventory.AddComponent<TeamTipComponet>((int)EWidget.Contain);
        tip.Initialize(m_window);
        InitUI();

        return base.Init();
    }

    void InitUI()
    {
        nameText.text = TeamMateContainer.GetInstance().GetPlayer().name;
    }

    public void Refress()
    {
        tip.Refress(TeamMateContainer.GetInstance().GetPlayer());
    }
}
