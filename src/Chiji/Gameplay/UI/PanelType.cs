/*
 * Lists the panel kinds by name; None comes first, so it is the value 0 that an unset PanelType
 * field holds.
 */
namespace Chiji.Gameplay.UI
{
    /// <summary>
    /// 面板类型：设置后面板进入返回栈（ReturnPanelContainer）
    /// </summary>
    public enum PanelType
    {
        None,
        MainPanel,
        MessageBox,
        ChestShop,
        Country,
        EventPanel,
        GuidePanel,
        MailPanel,
        MonthCardPanel,
        RechargePanel,
        SettingPanel,
        ShopPanel,
        StaticPanel,
        UpGradeGate,
        UpGradePanel,
    }
}
