/// <summary>
/// Constant resource paths for lobby panel prefabs, all in the Exporter/UI/Lobby/Prefabs folder;
/// the last segment is the prefab name and need not match the field name. Because they are const,
/// their values are compiled into each caller, so a changed path only takes effect once callers are
/// rebuilt.
/// </summary>
public class UIStaticDataPath
{
    public const string rechargePanelPath = "Exporter/UI/Lobby/Prefabs/RechagePanel";
    public const string lobbyPanelNewsPath = "Exporter/UI/Lobby/Prefabs/LobbyPanelNews";
    public const string lobbyTopPanelNewPath = "Exporter/UI/Lobby/Prefabs/LobbyTopPanelNew";
    public const string emailPanelPath = "Exporter/UI/Lobby/Prefabs/MailPanel";
    public const string invitateMatePanelPath = "Exporter/UI/Lobby/Prefabs/InvitateMatePanel";
    public const string leaveTheTeamPath = "Exporter/UI/Lobby/Prefabs/LeaveTheTeam";
    public const string guideBeforePath = "Exporter/UI/Lobby/Prefabs/BeforeGuide";
    public const string ShopChestPanelPath = "Exporter/UI/Lobby/Prefabs/SupplyPanel";
    public const string UpGradeGatePath = "Exporter/UI/Lobby/Prefabs/upgradechoosePanel";
    public const string UpGradePanelPath = "Exporter/UI/Lobby/Prefabs/UpgradePanel";
    public const string ChatPanelPath = "Exporter/UI/Lobby/Prefabs/ChatPanel";
    public const string FirstChargePath = "Exporter/UI/Lobby/Prefabs/FirstChargePanel";
    public const string MonthCardPath = "Exporter/UI/Lobby/Prefabs/OrderRewardPanel";
}
