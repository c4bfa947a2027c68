/*
 * Shows a battle info window holding two team cells and a return button, and hides or shows it in
 * response to the BattleInfoPanel_Opened and BattleInfoPanel_Closed events. CreateWindow builds
 * the window from its prefab path and attaches this component. Init wires the inventory widgets
 * and leaves the panel hidden. The registered listeners then toggle its visibility.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;

public class BattleInfoPanel : UIComponent
{
	private enum EWidget
	{
		ReturnBtn,
		LeftTeam,
		RightTeam
	}

	public const string windowPath = "Exporter/UI/Battle/Prefab/BattleInfoPanel";

	public static BattleInfoPanel CreateWindow()
	{
		// The window is built from the same prefab path as windowPath. The component is added to
		// the window's own game object and initialized with that window.
		UIWindow uIWindow = Singleton<UIWindowManager>.instance.CreateWindow("Exporter/UI/Battle/Prefab/BattleInfoPanel", false);
		BattleInfoPanel battleInfoPanel = ((UnityEngine.Component)uIWindow).gameObject.AddComponent<BattleInfoPanel>();
		battleInfoPanel.Initialize(uIWindow);
		return battleInfoPanel;
	}

	protected override bool Init()
	{
		GameObjectInventory component = GetComponent<GameObjectInventory>();
		UnityEngine.GameObject val = component.Get(0);
		// Inventory slot 0 is the return button. Slot 1 gets a cell for the host's team and slot 2
		// a cell for everyone else.
		component.AddComponent<BattleInfoTeamCell>(1).Initialize(m_window, true);
		component.AddComponent<BattleInfoTeamCell>(2).Initialize(m_window, isHost: false);
		UIEventListener.Get(val).SetEvent(UIEventType.PointerClick, OnReturnBtnClicked);
		// The panel starts hidden and becomes visible when the Opened event arrives.
		SetActive(false);
		return base.Init();
	}

	protected override void RegisterListener()
	{
		Singleton<EventManager>.instance.RegisterListener(EventID.BattleInfoPanel_Opened, OnPanelOpened);
		Singleton<EventManager>.instance.RegisterListener(EventID.BattleInfoPanel_Closed, OnPanelClosed);
		base.RegisterListener();
	}

	protected override void RemoveListener()
	{
		Singleton<EventManager>.instance.RemoveListener(EventID.BattleInfoPanel_Opened, OnPanelOpened);
		Singleton<EventManager>.instance.RemoveListener(EventID.BattleInfoPanel_Closed, OnPanelClosed);
		base.RemoveListener();
	}

	private void OnPanelOpened()
	{
		SetActive(true);
	}

	private void OnPanelClosed()
	{
		SetActive(false);
	}

	private void OnReturnBtnClicked(UIEvent obj)
	{
		// The return button does not hide the panel directly. It broadcasts Closed, which this
		// panel's own OnPanelClosed handles, so every other listener of that event is told as
		// well.
		Singleton<EventManager>.instance.BroadCast(EventID.BattleInfoPanel_Closed);
	}
}
