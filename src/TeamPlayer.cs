/*
 * Plain data for one team member; both gender flags are true when the source value is 0, and the
 * id is set through SetRid.
 */
using Chiji.Gameplay.UI;
using UnityEngine;

public class TeamPlayer : TemplateForCell
{
    public bool gender;
    public int hatRid;
    public int bagRid;
    public Sprite country;
    public int nation;
    public string name;
    public bool isReady;
    public bool isLeader;
    public bool isFriend;
    public int teamID;
    public int heroId;
    public bool heroGender;
    public bool isPlayer;

    public TeamPlayer()
    {

    }
}
