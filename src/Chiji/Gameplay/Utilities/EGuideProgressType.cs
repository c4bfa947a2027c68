namespace Chiji.Gameplay.Utilities
{
    /// <summary>
    /// Newbie guide progress (ESettingType.GuideProgress, kept by a SettingEnum).
    /// 0 = guide not done (the lobby offers the tutorial battle), 1 = tutorial done or declined,
    /// 2 = a normal battle has been played. Creating a character sets it back to 0; without a saved value
    /// the guide counts as done.
    /// </summary>
    public enum EGuideProgressType
    {
        GuideStage0 = 0,
        GuideStage1 = 1,
        GuideStage2 = 2,
    }
}
