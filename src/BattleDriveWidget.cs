/*
 * Drives the host's vehicle from on-screen buttons and shows its speed, fuel and health. Button
 * presses only set a target of -1, 0 or 1 per axis. Each frame, Update turns those targets into
 * smoothed throttle, steer and brake values and writes them to the vehicle, but only while the
 * host is the driver. The fuel and health bars refresh on proxy-model gas and HP updates for the
 * host's vehicle, and when the host starts driving or sitting; the fuel refresh also decides
 * whether throttle is allowed. The get-off and change-seat buttons send vehicle-use commands, the
 * latter behind a short cooldown counted in Update.
 */
using Chiji.Game.Data;
using Chiji.Game.Player;
using Chiji.Game.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.Util;
using DG.Tweening;
using EVP;
using UnityEngine;
using UnityEngine.UI;

public class BattleDriveWidget : UIComponent
{
    private enum EWidget
    {
        UpBtn,
        DownBtn,
        LeftBtn,
        RightBtn,
        GetOffBtn,
        BreakBtn,
        ChangeBtn,
        DriveBarRoot,
        OilBar,
        HpBar,
        CtrlRoot,
        SpeedText,
        OilBg,
        OilIcon,
    }

    /// <summary>
    /// Seconds the change-seat button stays locked after a request is sent; compared against
    /// curTime in Update.
    /// </summary>
    private const float ChangeBtnCd = 0.3f;
    /// <summary>
    /// Fuel fraction below which the fuel bar turns red.
    /// </summary>
    private const float WarnValue = 0.3f;

    string str_Drive_Horz = "Drive_UI_Horz";
    string str_Drive_Vert = "Drive_UI_Vert";

    private GameObject getoffBtn;
    private GameObject changeBtn;

    private GameObject ctrlRoot;
    private bool canClickChange = true;

    private Text speedText;
    private Image oilBar;
    private Image oilBg;
    private Image oilIcon;
    private Image hpBar;

    bool horzInput;
    bool vertInput;

    float targetHorz;
    float targetVert;

    /// <summary>
    /// StartHint creates these once and reuses them, so repeated low-fuel updates restart the same
    /// tweens instead of stacking new ones.
    /// </summary>
    DG.Tweening.Tweener cachedTweener1;
    DG.Tweening.Tweener cachedTweener2;

    float curTime;

    /// <summary>
    /// Set by UpdateGasImage. When false, Update writes zero throttle while steering and braking
    /// still apply.
    /// </summary>
    bool _canThrottle;

    /// <summary>
    /// Kept between frames because ActorEntityInputSource.DoValue updates them by ref from their
    /// previous values.
    /// </summary>
    float _steerInput;
    float _throttleInput;
    float _brakeInput;

    protected override bool Init()
    {
        var obj = GetComponent<GameObjectInventory>();
        var upBtn = obj.Get((int)EWidget.UpBtn);
        var downBtn = obj.Get((int)EWidget.DownBtn);
        var leftBtn = obj.Get((int)EWidget.LeftBtn);
        var rightBtn = obj.Get((int)EWidget.RightBtn);
        getoffBtn = obj.Get((int)EWidget.GetOffBtn);
        changeBtn = obj.Get((int)EWidget.ChangeBtn);

        oilBar = obj.GetComponent<Image>((int)EWidget.OilBar);
        hpBar = obj.GetComponent<Image>((int)EWidget.HpBar);
        ctrlRoot = obj.Get((int)EWidget.CtrlRoot);
        speedText = obj.GetComponent<Text>((int)EWidget.SpeedText);
        oilIcon = obj.GetComponent<Image>((int)EWidget.OilIcon);
        oilBg = obj.GetComponent<Image>((int)EWidget.OilBg);

        // Each direction button sets its axis on pointer down and clears it to 0 on pointer up;
        // both buttons of an axis share one release handler.
        UIEventListener.Get(upBtn).SetEvent(UIEventType.PointerDown, OnUpBtnDown);
        UIEventListener.Get(upBtn).SetEvent(UIEventType.PointerUp, OnVertBtnUp);

        UIEventListener.Get(downBtn).SetEvent(UIEventType.PointerDown, OnDownBtnDown);
        UIEventListener.Get(downBtn).SetEvent(UIEventType.PointerUp, OnVertBtnUp);

        UIEventListener.Get(leftBtn).SetEvent(UIEventType.PointerDown, OnLeftBtnDown);
        UIEventListener.Get(leftBtn).SetEvent(UIEventType.PointerUp, OnHorzBtnUp);

        UIEventListener.Get(rightBtn).SetEvent(UIEventType.PointerDown, OnRightBtnDown);
        UIEventListener.Get(rightBtn).SetEvent(UIEventType.PointerUp, OnHorzBtnUp);

        UIEventListener.Get(getoffBtn).SetEvent(UIEventType.PointerClick, OnGetOffBtnClicked);
        UIEventListener.Get(changeBtn).SetEvent(UIEventType.PointerClick, OnChangeBtnClicked);

        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<bool, int>(EventID.HostActor_VehicleState_Update, OnVehicleStateUpdate);

        // Each handler added here is removed in RemoveListener through the same indexer, so the
        // two lists must stay paired.
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ChijiViewProtocol.VIEW_PRIVATE_VEHICLE_ACTOR_PROPERTY_GAS].BubbleEventHandler += OnGasUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ChijiViewProtocol.VIEW_PRIVATE_VEHICLE_ACTOR_PROPERTY_HP].BubbleEventHandler += OnHpUpdate;

        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<bool, int>(EventID.HostActor_VehicleState_Update, OnVehicleStateUpdate);

        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ChijiViewProtocol.VIEW_PRIVATE_VEHICLE_ACTOR_PROPERTY_GAS].BubbleEventHandler -= OnGasUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)ChijiViewProtocol.VIEW_PRIVATE_VEHICLE_ACTOR_PROPERTY_HP].BubbleEventHandler -= OnHpUpdate;

        base.RemoveListener();
    }

    /// <summary>
    /// Drive and Sit refresh both bars and hide the crosshair, Leave shows the crosshair again, and
    /// any other state does nothing.
    /// </summary>
    private void OnVehicleStateUpdate(bool isTitan, int state)
    {
        switch ((io.dranonix.chiji_protocol.VehicleUseType)state)
        {
            case io.dranonix.chiji_protocol.VehicleUseType.Drive:
            case io.dranonix.chiji_protocol.VehicleUseType.Sit:
                {
                    UpdateHpImage();
                    UpdateGasImage();

                    if (CtiCrosshairCtrl.instance.mCurrentCrosshair != null)
                    {
                        CtiCrosshairCtrl.instance.mCurrentCrosshair.gameObject.SetActiveSafely(false);
                    }
                    break;
                }
            case io.dranonix.chiji_protocol.VehicleUseType.Leave:
                {
                    if (CtiCrosshairCtrl.instance.mCurrentCrosshair != null)
                    {
                        CtiCrosshairCtrl.instance.mCurrentCrosshair.gameObject.SetActiveSafely(true);
                    }
                    break;
                }
        }
    }
    //油箱提醒
    private void StartHint()
    {
        // The tweens fade to red over 1.5 s and back in endless yoyo loops; an existing tween that
        // is not playing is restarted instead of rebuilt.
        if (cachedTweener1 == null)
        {
            cachedTweener1 = oilBg.DOColor(Color.red, 1.5f).SetLoops(-1, DG.Tweening.LoopType.Yoyo);
        }
        else if (!cachedTweener1.IsPlaying())
        {
            cachedTweener1.Restart();
        }

        if (cachedTweener2 == null)
        {
            cachedTweener2 = oilIcon.DOColor(Color.red, 1.5f).SetLoops(-1, DG.Tweening.LoopType.Yoyo);
        }
        else if (!cachedTweener2.IsPlaying())
        {
            cachedTweener2.Restart();
        }
    }
    /// <summary>
    /// Pausing freezes the tweens partway through the colour change, so both colours are set back
    /// to white after each pause.
    /// </summary>
    private void StopHint()
    {
        if (cachedTweener1 != null)
            cachedTweener1.Pause();

        oilBg.color = Color.white;

        if (cachedTweener2 != null)
            cachedTweener2.Pause();

        oilIcon.color = Color.white;
    }

    private void OnUpBtnDown(UIEvent e)
    {
        SetVertInput(1);
    }
    private void OnDownBtnDown(UIEvent e)
    {
        SetVertInput(-1);
    }
    private void OnLeftBtnDown(UIEvent e)
    {
        SetHorzInput(-1);
    }
    private void OnRightBtnDown(UIEvent e)
    {
        SetHorzInput(1);
    }

    private void OnVertBtnUp(UIEvent e)
    {
        SetVertInput(0);
    }
    private void OnHorzBtnUp(UIEvent e)
    {
        SetHorzInput(0);
    }

    /// <summary>
    /// Leave is sent only when the action pointer reports that the host may exit the controller;
    /// otherwise an UnableToAct error is broadcast. This request uses the vehicle's miID, while
    /// seat changes and proxy-model lookups use MasterID.
    /// </summary>
    private void OnGetOffBtnClicked(UIEvent e)
    {
        var vehicle = CtiUtility.GetHostVehicle();
        if (vehicle != null)
        {
            var game_mode = CtiUtility.GetHostActionPointer().CheckActorControllerExit(CtiUtility.GetHostEntityWrapper());
            if (game_mode == Chiji.Game.Entity.CtiAbstractActivity.ActionID.Exit)
            {
                CtiCommoncmd.instance.SendUseVehicle(vehicle.miID, io.dranonix.chiji_protocol.VehicleUseType.Leave);
            }
            else
            {
                EventManager.instance.BroadCast(EventID.BattleWrongNotify, StaticDataManager.instance.GetGameConfig().ErrorMapping.Value.UnableToAct);
            }
        }
    }

    /// <summary>
    /// The cooldown starts only when a request is actually sent; with no vehicle the click leaves
    /// the button usable.
    /// </summary>
    private void OnChangeBtnClicked(UIEvent e)
    {
        if (!canClickChange)
            return;
        var vehicle = CtiUtility.GetHostVehicle();
        if (vehicle != null)
        {
            canClickChange = false;
            curTime = 0;
            CtiCommoncmd.instance.SendUseVehicle(vehicle.MasterID, io.dranonix.chiji_protocol.VehicleUseType.ChangeSeat);
        }
    }

    private void OnGasUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        var vehicle = CtiUtility.GetHostVehicle();
        // curs[0] is compared with the host vehicle's MasterID, so updates for other vehicles are
        // ignored.
        if (vehicle != null && vehicle.MasterID == bubbleevent.curs[0])
        {
            UpdateGasImage();
        }
    }

    private void OnHpUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        var vehicle = CtiUtility.GetHostVehicle();
        if (vehicle != null && vehicle.MasterID == bubbleevent.curs[0])
        {
            UpdateHpImage();
        }
    }

    private void UpdateGasImage()
    {
        var vehicle = CtiUtility.GetHostVehicle();
        if (vehicle != null)
        {
            // Throttle stays blocked if the vehicle has no proxy-model entry. With no static info,
            // or a Gasoline capacity that is not positive, throttle is allowed and the bar is left
            // untouched.
            _canThrottle = false;
            Chiji.cache.proxy_model.FightVehiclePM vehiclepm;
            if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().vehicles.TryGetValue(vehicle.MasterID, out vehiclepm))
            {
                io.dranonix.chiji.fbs.VehicleInfo vehicleInfo;
                if (StaticDataManager.instance.GetVehicleInfoMap().TryGetValue(vehiclepm.rid, out vehicleInfo) && vehicleInfo.Gasoline > 0)
                {
                    // For example, a fraction of 0.2 fills a fifth of the bar and turns it red
                    // because it is below WarnValue. Only a near-empty tank, below 0.001, starts
                    // the flashing hint.
                    var percent = vehiclepm.gasAmount / vehicleInfo.Gasoline;
                    oilBar.fillAmount = percent;
                    if (percent < 0.001f)
                    {
                        StartHint();
                    }
                    else
                    {
                        StopHint();
                    }

                    oilBar.color = percent < WarnValue ? Color.red : new Color(255 / 255f, 184 / 255f, 0 / 255f);
                    // Throttle is cut only when the tank is empty.
                    _canThrottle = vehiclepm.gasAmount > 0 ? true : false;
                }
                else
                {
                    _canThrottle = true;
                }
            }
        }
    }

    private void UpdateHpImage()
    {
        var vehicle = CtiUtility.GetHostVehicle();
        Chiji.cache.proxy_model.FightVehiclePM vehiclepm;
        io.dranonix.chiji.fbs.VehicleInfo vehicleInfo;
        if (vehicle != null
            && Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().vehicles.TryGetValue(vehicle.MasterID, out vehiclepm)
            && StaticDataManager.instance.GetVehicleInfoMap().TryGetValue(vehiclepm.rid, out vehicleInfo)
            && vehicleInfo.Hp > 0)
        {
            // Every lookup and a positive max Hp are required first, so a missing entry leaves the
            // bar as it was and no division by zero occurs; for example, hp 450 of 600 fills 0.75.
            hpBar.fillAmount = vehiclepm.hp / (float)vehicleInfo.Hp;
        }
    }

    /// <summary>
    /// While the host has no vehicle, the press or release is dropped and the previous target
    /// stays.
    /// </summary>
    private void SetHorzInput(float value)
    {
        var vehicle = CtiUtility.GetHostVehicle();
        if (vehicle != null)
        {
            targetHorz = value;
            horzInput = (Mathf.Abs(value) != 0.001f);
        }
    }

    private void SetVertInput(float value)
    {
        var vehicle = CtiUtility.GetHostVehicle();
        if (vehicle != null)
        {
            targetVert = value;
            vertInput = (Mathf.Abs(value) != 0.001f);
        }
    }

    private void Update()
    {
        // Counts up from the reset in OnChangeBtnClicked. At 60 fps the button unlocks on about
        // the 19th frame, when curTime first exceeds 0.3.
        if (!canClickChange)
        {
            curTime += Time.deltaTime;
            if (curTime > ChangeBtnCd)
            {
                canClickChange = true;
            }
        }

        var haveEmptySeat = false;
        var vehicle = CtiUtility.GetHostVehicle();
        if (vehicle != null)
        {
            // A seat counts as empty when its link point exists and has no linked entity; the
            // change-seat button is shown only if one is found.
            for (int i = 0; i < vehicle.LinkPoints.Length; i++)
            {
                if (vehicle.LinkPoints[i] != null && vehicle.LinkPoints[i]._linkEntity == null)
                {
                    haveEmptySeat = true;
                    break;
                }
            }

            // The product is truncated to int before the absolute value is taken, so a speed of
            // -5.5 gives -19.8, which truncates to -19 and shows 19.
            speedText.text = Singleton<NumericStringManager>.instance.GetNumber(Mathf.Abs((int)(vehicle.speed * 3.6f)));

            if (CtiUtility.IsHostPlayerValid())
            {
                var eEntity = CtiPlayerManager.instance.HostPlayer.playerEntity.entityActivity as Chiji.Game.Entity.CtiAbstractActivity;
                if (eEntity != null && eEntity.IsDriver)
                {
                    var fDt = Time.deltaTime;

                    // DoValue receives whether the positive and the negative direction is held,
                    // plus the frame time. Brake is fed as held whenever there is no vertical
                    // target.
                    ActorEntityInputSource.DoValue(targetVert > float.Epsilon, targetVert < -float.Epsilon, fDt, ref _throttleInput);
                    ActorEntityInputSource.DoValue(targetHorz > float.Epsilon, targetHorz < -float.Epsilon, fDt, ref _steerInput);
                    ActorEntityInputSource.DoValue(Mathf.Abs(targetVert) < float.Epsilon, false, fDt, ref _brakeInput);

                    var steerInput = Mathf.Clamp(_steerInput, -1f, 1f);
                    var throttleInput = Mathf.Clamp01(_throttleInput);
                    var backInput = Mathf.Clamp01(-_throttleInput);

                    var velocityDeadzone = 0.1f;
                    var throttleDeadzone = 0.1f;
                    var throttle = 0f;
                    var handbrake = 0f;

                    // When moving forward faster than 0.1, pulling back becomes handbrake instead
                    // of reverse; for example, at speed 8 with _throttleInput -0.6, throttle is 0
                    // and handbrake 0.6. When slower or reversing, back input above 0.1 gives
                    // throttle -0.6, and forward input above 0.1 drives forward. Inputs within the
                    // deadzone leave both at zero.
                    if (vehicle.speed > velocityDeadzone)
                    {
                        throttle = throttleInput;
                        handbrake = backInput;
                    }
                    else if (backInput > throttleDeadzone)
                    {
                        throttle = -backInput;
                        handbrake = 0f;
                    }
                    else if (throttleInput > throttleDeadzone)
                    {
                        throttle = throttleInput;
                        handbrake = 0f;
                    }

                    {
                        vehicle.steerInput = steerInput;
                        vehicle.throttleInput = _canThrottle ? throttle : 0;
                        // The smoothed brake applies only while neither the up nor the down button
                        // is held.
                        vehicle.brakeInput = Mathf.Abs(targetVert) < float.Epsilon ? _brakeInput : 0;
                        vehicle.handbrakeInput = handbrake;
                    }
                }
            }
        }

        // Both buttons are re-evaluated every frame, including after the host has left the
        // vehicle.
        getoffBtn.SetActiveSafely(vehicle != null);
        changeBtn.SetActiveSafely(haveEmptySeat);
    }
}
