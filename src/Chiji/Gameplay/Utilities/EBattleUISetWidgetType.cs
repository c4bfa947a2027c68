namespace Chiji.Gameplay.Utilities
{
    /// <summary>
    /// Battle HUD widgets whose position and scale the player can adjust (BattleUISetPanel's widgets[0..22]);
    /// the setting of each is ESettingType.BattleUI_Controller_On_L + (int)value.
    /// </summary>
    public enum EBattleUISetWidgetType
    {
        LensBtn = 0,
        GrenadeBtn = 1,
        JumpBtn = 2,
        ReloadBtn = 3,
        SkillBtn = 4,
        ShootJoy = 5,
        SquatBtn = 6,
        GrovelBtn = 7,
        ShootBtn = 8,
        WeaponRoot = 9,
        CancelBtn = 10,
        RunToggle = 11,
        AidBtn = 12,
        PackBtn = 13,
        PickRoot = 14,
        DoorBtn = 15,
        SupplyRoot = 16,
        DriveBtn = 17,
        GetOnBtn = 18,
        HpWidget = 19,
        KillInfoRoot = 20,
        EyeBtn = 21,
        EquipList = 22,
    }
}
