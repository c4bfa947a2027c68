/*
 * Builds the battle map signal marks under one inventory root: a safe-area mark and five
 * BattleMapSignalWidget wrappers. Each wrapper gets a factory that adds its concrete mark type and
 * initializes it with the shared config and context. SetScale forwards only to those wrappers.
 */
using Chiji.Gameplay.UI;
using Chiji.Util;
using System.Collections.Generic;

public class SignalMarkCollection : UIComponent
{
	private enum EWidget
	{
		SafeMark,
		IconMark,
		ClickableMark,
		CursorMark,
		WarnMark,
		DeadMark,
	}

	private BattleMapConfig mapConfig;
	/// <summary>
	/// Set by one Initialize overload; whichever of this field and mapConfig is not given stays
	/// null and is passed on to the marks unchanged.
	/// </summary>
	private DirectionRoolContext roolContext;

	private List<BattleMapSignalWidget> signalWidgetList = new List<BattleMapSignalWidget>();

	public void Initialize(UIWindow window, BattleMapConfig mapConfig)
	{
		// Stored before delegating to Initialize(window), so the value is already in place for
		// what that call starts.
		this.mapConfig = mapConfig;
		Initialize(window);
	}

	public void Initialize(UIWindow window, DirectionRoolContext roolContext)
	{
		this.roolContext = roolContext;
		Initialize(window);
	}

	protected override bool Init()
	{
		GameObjectInventory root = GetComponent<GameObjectInventory>();

		BattleMapSafeSignalMark safeMark = root.AddComponent<BattleMapSafeSignalMark>((int)EWidget.SafeMark);
		// The safe mark is kept out of signalWidgetList, so SetScale does not reach it.
		if (safeMark != null)
		{
			safeMark.Initialize(m_window, mapConfig, roolContext);
		}

		// Only the cursor mark picks its camp: Titan in titan mode, Host otherwise. The other
		// marks use the Host default.
		InitSignalWidget<BattleMapCursorSignalMark>(root, EWidget.CursorMark, CtiUtility.IsTitanMode() ? ECampType.Titan : ECampType.Host);
		InitSignalWidget<BattleMapClickableSignalMark>(root, EWidget.ClickableMark);
		InitSignalWidget<BattleMapItemSignalMark>(root, EWidget.IconMark);
		InitSignalWidget<BattleMapWarnSignalWidget>(root, EWidget.WarnMark);
		InitSignalWidget<BattleMapDeadSignalMark>(root, EWidget.DeadMark);

		return base.Init();
	}

	private void InitSignalWidget<T>(GameObjectInventory inventory, EWidget widgetType, ECampType campType = ECampType.Host) where T : BattleMapBaseSignalMark
	{
		BattleMapSignalWidget widget = inventory.AddComponent<BattleMapSignalWidget>((int)widgetType);
		// An empty slot is skipped and never added to the scaled list.
		if (widget != null)
		{
			widget.Initialize(m_window, InitSignalMark<T>, campType);
			signalWidgetList.Add(widget);
		}
	}

	/// <summary>
	/// Factory handed to the wrapper; it adds T to the given GameObject and uses the same window,
	/// config and context as the other marks.
	/// </summary>
	private T InitSignalMark<T>(UnityEngine.GameObject go) where T : BattleMapBaseSignalMark
	{
		var comp = go.AddComponent<T>();
		comp.Initialize(m_window, mapConfig, roolContext);
		return comp;
	}

	public void SetScale(float scale)
	{
		for (var i = 0; i < signalWidgetList.Count; i++)
		{
			signalWidgetList[i].SetScale(scale);
		}
	}
}
