/*
 * Shows one player's warning marker on the battle map for a limited time. OnSignalDraw arrives
 * through the event manager, and when the signal belongs to this widget's player it places and
 * rotates the marker and starts a countdown. UpdateFloat advances that countdown and hides the
 * marker once it passes ShowTime. The marker is also hidden when the host presses the alarm input
 * on the host's own marker, and whenever the player is updated.
 */
using UnityEngine;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Player;
using Chiji.Network;

public class BattleMapWarnSignalWidget : BattleMapBaseSignalMark, IUpdatable
{
    /// <summary>
    /// Display duration, measured in the same units as the deltaTime values that UpdateFloat adds
    /// up.
    /// </summary>
    private float ShowTime = 10;
    float curTime;
    /// <summary>
    /// This is true only while a shown marker is counting down, and UpdateFloat does nothing while
    /// it is false.
    /// </summary>
    bool isStart = false;

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<JoystickContext>(EventID.Joystick_Alarm_StateChanged, OnAlarmStateChanged);
        EventManager.instance.RegisterListener<int, Vector2, int>(EventID.BattleMap_WarnSignal_Draw, OnSignalDraw);
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<JoystickContext>(EventID.Joystick_Alarm_StateChanged, OnAlarmStateChanged);
        EventManager.instance.RemoveListener<int, Vector2, int>(EventID.BattleMap_WarnSignal_Draw, OnSignalDraw);
        base.RemoveListener();
    }

    private void OnAlarmStateChanged(JoystickContext context)
    {
        if (playerId == CtiPlayerManager.instance.HostPlayerID && context.state == EInputState.Down)
        {
            SetActive(false);
        }
    }

    private void OnSignalDraw(int playerId, Vector2 posScale,int dir)
    {
        if (playerId == this.playerId)
        {
            this.posScale = posScale;
            // Any negative coordinate hides the marker and stops the countdown instead of drawing
            // it.
            if (posScale.x < 0 || posScale.y < 0)
            {
                SetActive(false);
                isStart = false;
            }
            else
            {
                SetActive(true);
                // Setting curTime back to zero means a repeated draw for the same player restarts
                // the full display time.
                curTime = 0;
                isStart = true;
                if (mapConfig != null)
                {
                    // posScale is a fraction of the map's initial size, so with initSize (800,
                    // 600) and posScale (0.5, 0.25) the marker lands at (400, 150). dir is applied
                    // as a rotation in degrees around the Z axis.
                    rectTrans.anchoredPosition = new Vector2(mapConfig.initSize.x * posScale.x, mapConfig.initSize.y * posScale.y);
                    rectTrans.localEulerAngles =  Vector3.forward * dir;
                }
            }
        }
    }

    public void UpdateFloat(float deltaTime)
    {
        if(isStart)
        {
            curTime += deltaTime;
            if(curTime > ShowTime)
            {
                isStart = false;
                SetActive(false);
            }
        }
    }

    protected override void OnPlayerUpdate()
    {
        SetActive(false);
        base.OnPlayerUpdate();
    }
}
