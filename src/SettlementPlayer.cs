/*
 * Per-teammate settlement record filled from a remote fight player by Adapt. Adapt also clears
 * isDead, so a pooled instance starts out alive.
 */
using Chiji.cache.proxy_model;
using Chiji.Game;

/// <summary>
/// SettlementPlayer
/// </summary>
public class SettlementPlayer : AbstractSmartObj
{
    public int playerId;

    public int killCount;

    public string playerName;

    public int nation;

    public bool isDead;

    public void Adapt(RemoteFightPlayerPM playerPm)
    {
        playerId = playerPm.uid;
        killCount = playerPm.killCount;
        isDead = false;
        playerName = playerPm.nickname;
        nation = playerPm.nation;
    }

    public override void OnRelease()
    {
    }
}
