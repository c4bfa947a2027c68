/*
 * Drives the minimap that follows the host player. Init attaches the safe-zone, sound-signal and
 * attack-warning child widgets to inventory slots. Joystick alarm events rotate a warning marker
 * and send an alarm mark on release. Each UpdateMap call scrolls the map under a mask, clamping at
 * the map edges and shifting the indicators instead. It also points a line toward the safe circle
 * and feeds distances to the safe-zone widget.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Game.Data;
using Chiji.Game.Player;
using Chiji.Util;

public class MiniMap : BattleMap
{
	enum EWidget
	{
		/// <summary>
		/// Inventory slot indices start at 11, and each following member takes the next index, 12
		/// to 15.
		/// </summary>
		SafetyInfoRoot = 11,
		LineTransform,
		SoundRoot,
		WarnTriangle,
		WarnPool,
	}

    /// <summary>
    /// A joystick drag rate above this value counts as cancelling the alarm.
    /// </summary>
    private const float CancelRate = 1.5f;

	private BattleSafetyInfoWidget safeWidget;
	private BattleMapAttackWarnWidget attackWarnWidget;
	private RectTransform lineTrans;
	private RectTransform warnTrans;
	private Vector2 preMapPos;
	private float preAngle;

	protected override bool Init()
	{
		// base.Init runs first, and its result is what Init returns after the child widgets are
		// attached.
		bool result = base.Init();

        //点击小地图，打开全屏地图
        UIEventListener.Get(mapTrans.gameObject).SetEvent(UIEventType.PointerClick, EventID.BattleMap_BigMap_Open);

		safeWidget = inventory.AddComponent<BattleSafetyInfoWidget>((int)EWidget.SafetyInfoRoot);
		safeWidget.InitializeSafely(m_window);

		lineTrans = inventory.GetComponent<RectTransform>((int)EWidget.LineTransform);
		warnTrans = inventory.GetComponent<RectTransform>((int)EWidget.WarnTriangle);

		BattleMapSoundSignalWidget soundSignalWdg = inventory.AddComponent<BattleMapSoundSignalWidget>((int)EWidget.SoundRoot);
		soundSignalWdg.InitializeSafely(m_window);

		attackWarnWidget = inventory.AddComponent<BattleMapAttackWarnWidget>((int)EWidget.WarnPool);
		if (attackWarnWidget != null)
		{
			attackWarnWidget.Initialize(m_window, config);
		}

		return result;
	}

	protected override void RegisterListener()
	{
		EventManager.instance.RegisterListener<JoystickContext>(EventID.Joystick_Alarm_DragUpdate, OnAlarmDragUpdate);
		EventManager.instance.RegisterListener<JoystickContext>(EventID.Joystick_Alarm_StateChanged, OnAlarmStateChanged);

		base.RegisterListener();
	}

	protected override void RemoveListener()
	{
		EventManager.instance.RemoveListener<JoystickContext>(EventID.Joystick_Alarm_DragUpdate, OnAlarmDragUpdate);
		EventManager.instance.RemoveListener<JoystickContext>(EventID.Joystick_Alarm_StateChanged, OnAlarmStateChanged);

		base.RemoveListener();
	}

	private void OnAlarmDragUpdate(JoystickContext context)
	{
		// Within the cancel threshold, the marker is shown and rotated. Beyond it, the marker is
		// hidden.
		if (context.rate <= CancelRate)
		{
			warnTrans.gameObject.SetActiveSafely(true);
			if (context.isValid)
			{
				float angle = 0;
				if (Mathf.Abs(context.direction.x) > 0.001f)
				{
					// Converts the direction to a z-rotation. For example, (1,1) gives 45 + 90 =
					// 135 and (1,0) gives 90. A near-zero x skips the division and leaves 0.
					angle = Mathf.Atan(context.direction.y / context.direction.x) * 180 / Mathf.PI + 90;
				}
				if (context.direction.x < 0)
				{
					// Atan covers only half the circle, so a negative x adds 180. For example,
					// (-1,0) gives 90 + 180 = 270.
					angle += 180;
				}

				warnTrans.localEulerAngles = Vector3.forward * angle;
			}
		}
		else
		{
			warnTrans.gameObject.SetActiveSafely(false);
		}
	}

	private void OnAlarmStateChanged(JoystickContext context)
	{
		if (!CtiUtility.IsHostPlayerValid())
		{
			return;
		}

		// Only Down shows the marker. Any other state is treated as release, hides the marker and
		// sends a mark.
		if (context.state == EInputState.Down)
		{
			warnTrans.gameObject.SetActiveSafely(true);
		}
		else
		{
			warnTrans.gameObject.SetActiveSafely(false);
			if (context.rate <= CancelRate)
			{
				float angle = 0;
				if (context.isValid)
				{
					if (Mathf.Abs(context.direction.x) > 0.001f)
					{
						angle = Mathf.Atan(context.direction.y / context.direction.x) * Mathf.Rad2Deg + 90;
					}
					if (context.direction.x < 0)
					{
						angle += 180;
					}
				}
				else
				{
					// Without a valid joystick direction, the angle comes from the host's facing
					// as 180 minus its y rotation.
					angle = 180.0f - CtiPlayerManager.instance.HostPlayer.playerEntity.cachedTrans.eulerAngles.y;
				}

				Transform tmpTrans = CtiPlayerManager.instance.HostPlayer.playerEntity.cachedTrans;
				// Position is sent normalised by SceneLandSize. For example, x 400 on a land width
				// of 800 sends 0.5. The angle is truncated to an int.
				CtiCommoncmd.instance.SendMark(ESignalBtnType.Alarm, new Vector2(tmpTrans.position.x / GlobalDefine.SceneLandSize.x, tmpTrans.position.z / GlobalDefine.SceneLandSize.y), (int)(angle));
			}
			else
			{
				// Releasing beyond the cancel threshold sends position (-1,-1) with angle 0.
				CtiCommoncmd.instance.SendMark(ESignalBtnType.Alarm, new Vector2(-1, -1), 0);
			}
		}
	}

	protected override void OnAreaCirclePoisonStartFlagUpdate(bool startFlag, float time)
	{
		if (startFlag)
		{
			safeWidget.StartShrinking();
		}
		else
		{
			safeWidget.StopShrinking(time);
		}
		safeWidget.SetActiveSafely(true);

		base.OnAreaCirclePoisonStartFlagUpdate(startFlag, time);
	}

	protected override void OnAreaCirclePoisonInit()
	{
		safeWidget.SetActiveSafely(false);

		base.OnAreaCirclePoisonInit();
	}

	protected override void UpdateMap(GameObject attachedTarget, float deltaTime)
	{
		Vector3 hostPos = attachedTarget.transform.position;

		// The map moves opposite to the player, so the world position is negated and scaled to
		// canvas units.
		Vector2 pos = new Vector2(-hostPos.x * scale2Canvas, -hostPos.z * scale2Canvas);
		Vector2 halfMaskSize = config.halfMaskSize;

		float movedX = 0;
		float movedY = 0;
		Vector2 initSize = new Vector2(config.initSize.x, config.initSize.y);

		// Near an edge, the map is clamped so it never leaves the mask, and the overflow moves the
		// indicators instead. With halfMask.x 100 and initSize.x 1000, a pos.x of -50 gives movedX
		// 50 and a map x of -100. A pos.x of -950 gives movedX -50 and a map x of -900.
		if (pos.x > -halfMaskSize.x)
		{
			movedX = pos.x + halfMaskSize.x;
		}
		else if (pos.x < -initSize.x + halfMaskSize.x)
		{
			movedX = pos.x + initSize.x - halfMaskSize.x;
		}

		if (pos.y > -halfMaskSize.y)
		{
			movedY = pos.y + halfMaskSize.y;
		}
		else if (pos.y < -initSize.y + halfMaskSize.y)
		{
			movedY = pos.y + initSize.y - halfMaskSize.y;
		}

		pos.x -= movedX;
		pos.y -= movedY;

		// centerPos is updated every frame, but the transforms move only when the map shifts by
		// more than one unit.
		config.centerPos = pos;
		if ((pos - preMapPos).sqrMagnitude > 1)
		{
			mapTrans.localPosition = pos;
			dangerRootTrans.localPosition = mapTrans.localPosition;
			signalRootTrans.localPosition = mapTrans.localPosition;
			//跟随小地图
			warnTrans.anchoredPosition = new Vector2(-movedX, -movedY);
			//跟随小地图
			lineTrans.anchoredPosition = new Vector2(-movedX, -movedY);

			if (attackWarnWidget != null)
			{
				attackWarnWidget.transform.localPosition = new Vector2(-movedX, -movedY);
			}

			preMapPos = pos;
		}

        //计算方向
        if (safeCircle != null && poisonCircle != null)
        {
            Vector3 safeDis = attachedTarget.transform.position - new Vector3(safeCircle.position.x, attachedTarget.transform.position.y, safeCircle.position.y);
            Vector3 poisonDis = attachedTarget.transform.position - new Vector3(poisonCircle.position.x, attachedTarget.transform.position.y, poisonCircle.position.y);
            Vector3 preDis = attachedTarget.transform.position - new Vector3(preCircle.position.x, attachedTarget.transform.position.y, preCircle.position.y);

            // Squared lengths are compared, which avoids a square root. The guide line is hidden
            // while the player is inside the safe circle.
            if (safeDis.sqrMagnitude < safeCircle.radius * safeCircle.radius)
            {
                lineTrans.gameObject.SetActiveSafely(false);
            }
            else
            {
                lineTrans.gameObject.SetActiveSafely(true);

                // The safe circle's world position is scaled by initSize over SceneLandSize and
                // added to the map offset. This gives the vector the line points along.
                float mapX = pos.x + initSize.x * safeCircle.position.x / GlobalDefine.SceneLandSize.x;
                float mapY = pos.y + initSize.y * safeCircle.position.y / GlobalDefine.SceneLandSize.y;

                // A negative mapX adds 180 to cover the left half. A mapX of 0 makes Atan receive
                // an infinite or NaN ratio.
                float newAngle = Mathf.Atan(mapY / mapX) * 180 / Mathf.PI;

                if (mapX < 0)
                {
                    newAngle += 180;
                }

                // The rotation and length are rewritten only when the angle changes by more than 1
                // degree, so the length can lag while the angle is steady.
                if (Mathf.Abs(newAngle - preAngle) > 1)
                {
                    lineTrans.localEulerAngles = new Vector3(0, 0, newAngle);
                    lineTrans.sizeDelta = new Vector2(Mathf.Sqrt(mapX * mapX + mapY * mapY), lineTrans.sizeDelta.y);

                    preAngle = newAngle;
                }
            }

            float preMaxRadius = preCircle.radius - safeCircle.radius;
            // Keeps the divisor away from zero when the previous and safe circles have equal
            // radii.
            if (Mathf.Abs(preMaxRadius) < 0.001f)
            {
                preMaxRadius = 0.001f;
            }
            //更新信息
            if (safeWidget != null)
            {
                // The arguments are distance outside the safe edge, depth inside the poison
                // circle, depth inside the previous circle, and shrink progress. For example,
                // radii of 500 (previous), 350 (poison) and 200 (safe) give (500 - 350) / 300 =
                // 0.5.
                safeWidget.SetDist(safeDis.magnitude - safeCircle.radius, poisonCircle.radius - poisonDis.magnitude, preCircle.radius - preDis.magnitude, (preCircle.radius - poisonCircle.radius) / preMaxRadius);
            }
        }

		if (safeWidget != null)
		{
			safeWidget.UpdateLogic(deltaTime);
		}

		if (attackWarnWidget != null)
		{
			// The attack-warning widget gets the host position normalised by SceneLandSize, the
			// same scale used when sending marks.
			attackWarnWidget.UpdatePos(new Vector2(hostPos.x / GlobalDefine.SceneLandSize.x, hostPos.z / GlobalDefine.SceneLandSize.y));
		}
	}
}
