/*
 * Shows an auto-run target area after a one-second wait and starts auto-run if the joystick drag
 * ends inside it. StartUpdate arms the wait, an external caller feeds frame time into UpdateFloat,
 * and UpdateFloat reveals the widget once the wait passes. Every joystick End event calls
 * StopUpdate, which resets the progress state and hides the widget.
 */
using UnityEngine;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Util;

public class AutoRunWidget : UIComponent, IUpdatable
{
    /// <summary>
    /// Wait in seconds before the widget appears. The timer must go strictly past this value.
    /// </summary>
    private const float TotalTime = 1.0f;

    private enum EWidget : int
    {
        UpArea,
    }

    /// <summary>
    /// The progress state moves from None to Waiting in StartUpdate, from Waiting to Appear in
    /// UpdateFloat, and back to None in StopUpdate.
    /// </summary>
    private enum EProgress : int
    {
        None,
        Waiting,
        Appear,
    }

    RectTransform upAreaTrans;

    EProgress progress;

    float curTime;

    /// <summary>
    /// When this is set, StartUpdate does nothing, so the widget can never appear.
    /// </summary>
    public bool abortCheck;

    protected override bool Init()
    {
        var inv = GetComponent<GameObjectInventory>();
        upAreaTrans = inv.GetComponent<RectTransform>((int)EWidget.UpArea);

        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<JoystickContext>(EventID.Joystick_Move_StateChanged, OnMoveStateChanged);
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<JoystickContext>(EventID.Joystick_Move_StateChanged, OnMoveStateChanged);
    }

    void OnMoveStateChanged(JoystickContext context)
    {
        if (context.state == EIState.End)
        {
            if (progress == EProgress.Appear)
            {
                // The release point is tested against the area in screen space through the UI
                // camera.
                if (RectTransformUtility.RectangleContainsScreenPoint(upAreaTrans, context.screenPos, UIWindowManager.instance.m_uiCamera))
                {
                    // The widget is reset before the broadcast, so listeners see it already
                    // hidden.
                    StopUpdate();

                    EventManager.instance.BroadCast(EventID.Battle_Start_AutoRun);
                }
                else
                {
                    StopUpdate();
                }
            }
            else
            {
                StopUpdate();
            }
        }
    }

    public void UpdateFloat(float deltaTime)
    {
        if (progress == EProgress.Waiting)
        {
            curTime += deltaTime;

            // With deltaTime 0.02, curTime goes past 1.0 after about 51 frames.
            if (curTime > TotalTime)
            {
                progress = EProgress.Appear;
                curTime = 0f;

                SetActive(true);
            }
        }
    }

    public void StartUpdate()
    {
        if (abortCheck)
        {
            return;
        }

        if (CtiUtility.s_cur_fight_scene_uid < 0)
        {
            return;
        }

        // Calls made while already Waiting or Appear do not restart the timer.
        if (progress == EProgress.None)
        {
            progress = EProgress.Waiting;
            curTime = 0f;
        }
    }

    public void StopUpdate()
    {
        progress = EProgress.None;
        SetActive(false);
    }
}
