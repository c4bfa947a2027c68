namespace Chiji.Gameplay.Utilities
{
    /// <summary>
    /// Guide steps as written to ESettingType.GuideProgress. A newly created character starts the guide from the
    /// beginning, so the lobby offers the tutorial battle.
    /// </summary>
    public static class EGuideProcess
    {
        public const int OPEN_DRIVE_PANEL = (int)EGuideProgressType.GuideStage0;
    }
}
