/// <summary>Team signals a player sends (CMD_MARK_Data.markType, echoed in PlayerMarkDTO.markType).</summary>
public enum ESignalBtnType
{
    MapSignal = 0,
    Alarm = 1,
    Follow = 2,
    Flee = 3,
    Item = 4,
}
