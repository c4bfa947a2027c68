/*
 * Lists the settings SettingManager stores, with the 22 plain entries numbered by hand and each
 * widget entry computed as BattleUI_Controller_On_L plus its EBattleUISetWidgetType value. Because
 * the widget values are computed, reordering or inserting in EBattleUISetWidgetType renumbers the
 * matching settings here too. For example, HpWidget is 22 + 19 = 41, and EquipList, the last, is
 * 22 + 22 = 44.
 */
namespace Chiji.Gameplay.Utilities
{
    /// <summary>
    /// Settings kept by SettingManager (keyed by the int value; the PlayerPrefs key is ToString()).
    /// The first 22 are plain settings; from 22 on come the adjustable battle HUD widgets in the order of
    /// EBattleUISetWidgetType, so both (ESettingType)(22 + (int)widgetType) and
    /// BattleUI_Controller_On_L + (int)widgetType land on the widget's entry.
    /// </summary>
    public enum ESettingType
    {
        /// <summary>
        /// Values 0 to 21 are written out, so the plain block stays fixed; a new plain setting
        /// numbered 22 or more would share a value with a widget entry.
        /// </summary>
        ServerId = 0,
        Ip = 1,
        GuideProgress = 2,
        AutoSearch = 3,
        LockTargetMode = 4,
        LoadingGuide = 5,
        LoadingTitanGuide = 6,
        ClickInterval = 7,
        DoubleClickInterval = 8,
        ClickDragTheshold = 9,
        NormalCameraSpeed = 10,
        AimCameraSpeed = 11,
        Scope2CameraSpeed = 12,
        Scope4CameraSpeed = 13,
        Scope8CameraSpeed = 14,
        EyeCameraSpeed = 15,
        CheckPingDate = 16,
        LoginIP = 17,
        Language = 18,
        Quality = 19,
        CheckPingHour = 20,
        YouMeVolume = 21,

        /// <summary>Start of the battle HUD widget entries (the first widget).</summary>
        BattleUI_Controller_On_L = 22,
        /// <summary>
        /// LensBtn has the same value, 22, as BattleUI_Controller_On_L, and for a value with two
        /// names Enum.ToString may return either name.
        /// </summary>
        LensBtn = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.LensBtn,
        GrenadeBtn = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.GrenadeBtn,
        JumpBtn = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.JumpBtn,
        ReloadBtn = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.ReloadBtn,
        SkillBtn = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.SkillBtn,
        ShootJoy = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.ShootJoy,
        SquatBtn = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.SquatBtn,
        GrovelBtn = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.GrovelBtn,
        ShootBtn = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.ShootBtn,
        WeaponRoot = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.WeaponRoot,
        CancelBtn = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.CancelBtn,
        RunToggle = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.RunToggle,
        AidBtn = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.AidBtn,
        PackBtn = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.PackBtn,
        PickRoot = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.PickRoot,
        DoorBtn = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.DoorBtn,
        SupplyRoot = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.SupplyRoot,
        DriveBtn = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.DriveBtn,
        GetOnBtn = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.GetOnBtn,
        HpWidget = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.HpWidget,
        KillInfoRoot = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.KillInfoRoot,
        EyeBtn = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.EyeBtn,
        /// <summary>
        /// 44 is the highest value; a widget added after EquipList in EBattleUISetWidgetType needs
        /// its own line here to get a name.
        /// </summary>
        EquipList = BattleUI_Controller_On_L + (int)EBattleUISetWidgetType.EquipList,
    }
}
