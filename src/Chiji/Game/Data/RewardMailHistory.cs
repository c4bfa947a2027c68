namespace Chiji.Game.Data
{
    /// <summary>
    /// A reward mail the player has received, by rid (StaticDataManager.GetRewardMail). The client only keeps
    /// the map; no field of an entry is read.
    /// </summary>
    public class RewardMailHistory
    {
    }
}
