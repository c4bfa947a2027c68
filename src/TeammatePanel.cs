/*
 * Attaches a TeamMemberCell to this panel's children in team order, one per team member other than
 * the host. Init returns false when there is no fight player model. Otherwise children are used
 * from index 0 upward, so the panel needs at least as many children as it has teammates.
 */
using Chiji.cache.proxy_model;
using Chiji.Game.Player;
using Chiji.Gameplay.UI;

public class TeammatePanel : UIComponent
{
	protected override bool Init()
	{
		FightPlayerPM fightPlayerPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM();
		if (fightPlayerPM == null)
		{
			return false;
		}
		int num = 0;
		for (int i = 0; i < fightPlayerPM.teamMembers.Count; i++)
		{
			if (fightPlayerPM.teamMembers[i] != Singleton<CtiPlayerManager>.instance.HostPlayerID)
			{
				TeamMemberCell teamMemberCell = base.transform.GetChild(num).gameObject.AddComponent<TeamMemberCell>();
				teamMemberCell.Initialize(base.m_window);
				teamMemberCell.SetActive(true);
				teamMemberCell.SetPlayer(fightPlayerPM.teamMembers[i]);
				num++;
			}
		}
		return base.Init();
	}
}
