/// <summary>Timed actions shown by the battle progress bar (BattleProgressBar_StartProgress).</summary>
public enum EProgressBarType
{
    UseItem = 0,
    Aid = 1,
}
