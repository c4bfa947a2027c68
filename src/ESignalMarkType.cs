/// <summary>Kinds of teammate notifications shown for received signals (BattleTeamNotify).</summary>
public enum ESignalMarkType
{
    Cursor = 0,
    Alarm = 1,
    Item = 2,
}
