/// <summary>
/// Hide flags sent on Battle_Widget_HideFlag besides the host states of EHideFlagType; they follow
/// EHideFlagType.Count in the same id space.
/// </summary>
public enum EBattleWidget
{
    Map = (int)EHideFlagType.Count,
}

public enum EBattleUIWidgetType
{
    OutsightFlag = (int)EHideFlagType.Count + 1,
}

public enum EBattleWidgetHide
{
    RushQTE = (int)EHideFlagType.Count + 2,
}
