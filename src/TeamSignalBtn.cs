/*
 * Runs one team signal button with a ten second cooldown, shown by a mask and a countdown text.
 * Init configures the button by btnType. Follow and Flee send a mark when clicked. Alarm attaches
 * a Joystick to slot 3 and starts its cooldown when the alarm joystick is released with a rate
 * under 1.5. UpdateFloat counts the timer down, and StopCount ends it once the timer drops below
 * zero.
 */
using Chiji.Gameplay;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;
using UnityEngine.UI;

public class TeamSignalBtn : UIComponent, IUpdatable
{
	public enum EType
	{
		Follow,
		Flee,
		Alarm
	}

	private enum EWidget
	{
		Btn,
		TimeText,
		MaskImage,
		Joystick
	}

	private const float CoolDown = 10f;

	private Image maskImage;

	private Text timeText;

	private Joystick alarmJoystick;

	private ESignalBtnType btnType;

	private float curTime;

	private int displayedTime;

	private bool isStart;

	public void Initialize(UIWindow window, ESignalBtnType type)
	{
		// btnType is set before the base Initialize call because Init branches on it.
		btnType = type;
		Initialize(window);
	}

	protected override bool Init()
	{
		GameObjectInventory component = GetComponent<GameObjectInventory>();
		maskImage = component.GetComponent<Image>(2);
		timeText = component.GetComponent<Text>(1);
		GameObject val = component.Get(0);
		switch (btnType)
		{
		case ESignalBtnType.Alarm:
			alarmJoystick = component.AddComponent<Joystick>(3);
			alarmJoystick.Initialize(m_window, EJoystickType.Alarm, false);
			alarmJoystick.RegisterTrigger(val, -1);
			UIDragEventListener.Get(val).SetEvent(UIEventType.PointerClick, OnBtnClicked);
			break;
		case ESignalBtnType.Follow:
		case ESignalBtnType.Flee:
			UIEventListener.Get(val).SetEvent(UIEventType.PointerClick, OnBtnClicked);
			break;
		}
		// Init ends with StopCount so the mask is hidden before any signal has been sent.
		StopCount();
		return base.Init();
	}

	protected override void RegisterListener()
	{
		Singleton<EventManager>.instance.RegisterListener<JoystickContext>(EventID.Joystick_Alarm_StateChanged, OnAlarmStateChanged);
	}

	protected override void RemoveListener()
	{
		Singleton<EventManager>.instance.RemoveListener<JoystickContext>(EventID.Joystick_Alarm_StateChanged, OnAlarmStateChanged);
	}

	private void OnAlarmStateChanged(JoystickContext context)
	{
		// Only the Alarm button reacts, and only to Release states with a rate below 1.5.
		if (btnType == ESignalBtnType.Alarm && context.state == EJoystickState.Release && context.rate < 1.5f)
		{
			StartCount();
		}
	}

	private void OnBtnClicked(UIEvent e)
	{
		// Clicks during the cooldown are ignored. Alarm clicks never send a mark from here.
		if (!isStart && (btnType == ESignalBtnType.Follow || btnType == ESignalBtnType.Flee))
		{
			Singleton<CtiCommoncmd>.instance.SendMark(btnType, (Vector2)Vector3.one, CommonExtension.ToInt(true));
			StartCount();
		}
	}

	public void UpdateFloat(float deltaTime)
	{
		if (isStart)
		{
			// Example: curTime 0.2 minus a 0.3 delta gives -0.1, which stops the count. The final
			// UpdateText then shows 0 because the cast truncates toward zero.
			curTime -= deltaTime;
			if (curTime < 0f)
			{
				StopCount();
			}
			UpdateText();
		}
	}

	public void StartCount()
	{
		curTime = 10f;
		isStart = true;
		MonoExtension.SetActiveSafely(((Component)(object)maskImage).gameObject, true);
		UpdateText();
	}

	public void StopCount()
	{
		isStart = false;
		MonoExtension.SetActiveSafely(((Component)(object)maskImage).gameObject, false);
	}

	private void UpdateText()
	{
		// The text is rewritten only when the whole-second value changes. 10.0 shows 10, and
		// everything from 9.99 down to 9.0 shows 9.
		if ((int)curTime != displayedTime)
		{
			displayedTime = (int)curTime;
			timeText.text = Singleton<NumericStringManager>.instance.GetNumber(displayedTime);
		}
	}
}
