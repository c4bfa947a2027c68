using io.dranonix.chiji.fbs;

/// <summary>A skill a player carries: its row of the Skill table and the data the battle uses (icon, cd, buff effects).</summary>
public class CtiSkillBase
{
    public int Rid { get; private set; }
    public Skill Info { get; private set; }
    public Data Data { get; private set; }

    public CtiSkillBase(Skill info)
    {
        Rid = info.Rid;
        Info = info;
        Data = info.Data.Value;
    }
}
