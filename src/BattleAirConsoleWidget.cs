/// <summary>
/// Drives the parachute controls: Init takes the parachute button, rush button and speed bar from
/// the inventory by slot, and wires pointer down and up on the rush button. Pressing and releasing
/// send rush start and stop through the command singleton, unless auto-parachute is on, in which
/// case both events broadcast a warning instead. The auto flag is kept current by an event listener
/// that the base class hooks add and remove.
/// </summary>
public class BattleAirConsoleWidget : Chiji.Gameplay.UI.UIComponent
{
	/// <summary>
	/// Slot order matches the indices used in Init: 0 is the parachute button, 1 the rush button
	/// and 2 the speed bar.
	/// </summary>
	private enum EWidget
	{
		ParrachuteBtn,
		ParaRushBtn,
		ParachuteSpeedBar
	}

	private UnityEngine.GameObject paraRushBtn;

	private ParachuteSpeedBar parachuteBar;

	private ParachuteBtn parachuteBtn;

	/// <summary>
	/// Stays false until the first enable-changed event arrives, so rush presses are sent by
	/// default.
	/// </summary>
	private bool isAutoParaEnable;

	protected override bool Init()
	{
		GameObjectInventory inventory = GetComponent<GameObjectInventory>();
		paraRushBtn = inventory.Get(1);
		parachuteBtn = inventory.AddComponent<ParachuteBtn>(0);
		parachuteBtn.Initialize(m_window);
		parachuteBar = inventory.AddComponent<ParachuteSpeedBar>(2);
		parachuteBar.Initialize(m_window);
		Chiji.Gameplay.UI.UIEventListener.Get(paraRushBtn).SetEvent(Chiji.Gameplay.UI.UIEventType.PointerDown, OnParaRushBtnDown);
		Chiji.Gameplay.UI.UIEventListener.Get(paraRushBtn).SetEvent(Chiji.Gameplay.UI.UIEventType.PointerUp, OnParaRushBtnUp);
		return base.Init();
	}

	protected override void RegisterListener()
	{
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RegisterListener<bool>(EventID.AutoParachute_Enable_Changed, OnAutoParaEnableChanged);
		base.RegisterListener();
	}

	protected override void RemoveListener()
	{
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RemoveListener<bool>(EventID.AutoParachute_Enable_Changed, OnAutoParaEnableChanged);
		base.RemoveListener();
	}

	private void OnAutoParaEnableChanged(bool isEnable)
	{
		isAutoParaEnable = isEnable;
	}

	private void OnParaRushBtnDown(Chiji.Gameplay.UI.UIEvent e)
	{
		if (isAutoParaEnable)
		{
			Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.BroadCast(EventID.AutoParachute_Show_Warn);
		}
		else
		{
			Singleton<CtiCommoncmd>.instance.SendRush(true);
		}
	}

	/// <summary>
	/// The release also warns when auto is on, so one tap then raises two warnings.
	/// </summary>
	private void OnParaRushBtnUp(Chiji.Gameplay.UI.UIEvent e)
	{
		if (isAutoParaEnable)
		{
			Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.BroadCast(EventID.AutoParachute_Show_Warn);
		}
		else
		{
			Singleton<CtiCommoncmd>.instance.SendRush(false);
		}
	}
}
