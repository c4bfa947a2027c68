/*
 * Runs the full-screen battle map: it opens and closes on events, pans by one-finger drag, zooms
 * through a slider that a two-finger pinch also drives, and sends map marks on click. Each frame
 * UpdateMap keeps the map inside the mask and copies its position to the danger and signal layers.
 * It also records the scroll offset that the next zoom reuses and draws a line from the player to
 * the safe circle. RegisterListener relies on the fields that Init assigns.
 */
using Chiji.Gameplay.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Chiji.Game;
using Chiji.Util;
using Chiji.Game.Player;
using Chiji.Game.UI;
using Chiji.Gameplay.Utilities;

public class BigMap : BattleMap {
	/// <summary>
	/// Values are indices into inventory; members after AirLine continue implicitly from 14 to 17.
	/// </summary>
	private enum EWidget
	{
		ScaleSlider = 11, //  UnityEngine.UI.Slider
		ReturnBtn = 12, //  UnityEngine.GameObject
		AirLine = 13,	//UnityEngine.GameObject
		AutoParachutePanel,	//UnityEngine.GameObject
		AutoParachuteTexts,	//UnityEngine.GameObject
		MapGuide,	//UnityEngine.GameObject
		SafeLine,	//UnityEngine.RectTransform
	}
	private UnityEngine.UI.Slider scaleSlider;
	private GameObject guideObj;
	private RectTransform lineTrans;
	/// <summary>
	/// Half on both axes, so the first zoom centres the view on the middle of the map.
	/// </summary>
	private static Vector2 defaultOffset = Vector2.one / 2;
	/// <summary>
	/// curOffset is the fraction of the scaled map size scrolled past the origin; preMapPos is the
	/// last position written to the map layers.
	/// </summary>
	private Vector2 curOffset = defaultOffset, preMapPos;
	private float curScaleValue = 1;
	/// <summary>
	/// Negative means no pinch is in progress, so the next two-finger frame only records a start
	/// distance.
	/// </summary>
	private float fingerDist = -1;
	private List<Touch> touchList = new List<Touch>(2);
	/// <summary>
	/// Forces the next UpdateMap to write positions even when the map moved by 1 unit or less.
	/// </summary>
	private bool isMapDirty = true; //just for clean position of mark
	/// <summary>
	/// Stays null in Titan mode; every use below checks IsTitanMode first.
	/// </summary>
	private AutoParachuteUI autoParachute = null;
	protected override bool Init()
	{
		bool result = base.Init();
		scaleSlider = inventory.GetComponent<Slider>((int)EWidget.ScaleSlider);
		if(!CtiUtility.IsTitanMode()){
			autoParachute = new AutoParachuteUI();
			autoParachute.scale2Canvas = scale2Canvas;
			autoParachute.Initialize(inventory.Get((int)EWidget.AirLine),inventory.Get((int)EWidget.AutoParachutePanel),inventory.Get((int)EWidget.AutoParachuteTexts),gameObject);
		}
		guideObj = inventory.Get((int)EWidget.MapGuide);
		lineTrans = inventory.GetComponent<RectTransform>((int)EWidget.SafeLine);

		var closeButton = inventory.Get((int)EWidget.ReturnBtn);
		UIEventListener.Get(closeButton).SetEvent(UIEventType.PointerClick, EventID.BattleMap_BigMap_Close);

		// Drag and click share the map object, so clicks land in the map's own local space.
		UIDragEventListener.Get(mapTrans.gameObject).SetEvent(UIEventType.Drag, new System.Action<UIEvent>(OnMapDrag));
		UIDragEventListener.Get(mapTrans.gameObject).SetEvent(UIEventType.PointerClick, new System.Action<UIEvent>(OnMapClick));

		return result;
	}

	protected override void RegisterListener()
	{
		base.RegisterListener();
		if(!CtiUtility.IsTitanMode()){
			autoParachute.RegisterListener();
		}
		scaleSlider.onValueChanged.AddListener(OnScaleSliderValueChanged);
		Singleton<EventManager>.instance.RegisterListener(EventID.BattleMap_BigMap_Open, OnBigMapOpened);
		Singleton<EventManager>.instance.RegisterListener(EventID.BattleMap_BigMap_Close, OnBigMapClosed);
		Singleton<EventManager>.instance.RegisterListener(EventID.EVT_PARACHUTE, OnParachuteBegin);
		Singleton<EventManager>.instance.RegisterListener(EventID.BattleMap_ClickableSignal_TryClick, OnSignalTryClick);
	}

	protected override void RemoveListener()
	{
		base.RemoveListener();
		if(!CtiUtility.IsTitanMode()){
			autoParachute.RemoveListener();
		}
		scaleSlider.onValueChanged.RemoveAllListeners();
		Singleton<EventManager>.instance.RemoveListener(EventID.BattleMap_BigMap_Open, OnBigMapOpened);
		Singleton<EventManager>.instance.RemoveListener(EventID.BattleMap_BigMap_Close, OnBigMapClosed);
		Singleton<EventManager>.instance.RemoveListener(EventID.EVT_PARACHUTE, OnParachuteBegin);
		Singleton<EventManager>.instance.RemoveListener(EventID.BattleMap_ClickableSignal_TryClick, OnSignalTryClick);
	}
	void OnParachuteBegin(){
		guideObj.SetActiveSafely(true);
	}
	void OnBigMapToggle()
	{
		SetActive(!IsActive);
		if(!IsActive){
			Singleton<EventManager>.instance.BroadCast(EventID.EVT_OPEN_BIG_MAP);
		}
	}

	/// <summary>
	/// Opening hides the small map widget through the hide flag, and closing clears that flag.
	/// </summary>
	void OnBigMapOpened(UIEvent e)
	{
		SetActive(true);
		Singleton<EventManager>.instance.BroadCast(EventID.EVT_OPEN_BIG_MAP);
		Singleton<EventManager>.instance.BroadCast(EventID.Battle_Widget_HideFlag, (int)EBattleWidget.Map, true);
	}

	void OnBigMapClosed(UIEvent e)
	{
		SetActive(false);
		Singleton<EventManager>.instance.BroadCast(EventID.Battle_Widget_HideFlag, (int)EBattleWidget.Map, false);
	}

	void OnMapDrag(UIEvent e)
	{
		// Only single-touch drags pan, so a pinch does not also move the map.
		if (Input.touchCount == 1)
		{
			mapTrans.anchoredPosition += e.m_eventData.delta * curScaleValue;
			dangerRootTrans.anchoredPosition = mapTrans.anchoredPosition;
			signalRootTrans.anchoredPosition = mapTrans.anchoredPosition;
			isMapDirty = true;
		}
	}

	void OnSignalTryClick(){
		if(!CtiUtility.IsTitanMode() && autoParachute.autoParaEnable)
		{
			autoParachute.ShowCannotMarkSignal();
		}
		else
		{
			// Sends (-1, -1) in place of a normalized map point.
			CtiCommoncmd.instance.SendMark(ESignalBtnType.MapSignal, new Vector2(-1, -1));
		}
	}

	/// <summary>
	/// Raises the map click event.
	/// </summary>
	/// <param name="e">E.</param>
	void OnMapClick(UIEvent e)
	{
		// Marking is refused while auto parachute is enabled.
		if(!CtiUtility.IsTitanMode() && autoParachute.autoParaEnable)
		{
			autoParachute.ShowCannotMarkSignal();
		}
		else
		{
			Vector2 localPos;
			Vector2 normalized = Vector2.zero;
			if (RectTransformUtility.ScreenPointToLocalPointInRectangle(mapTrans, e.m_eventData.position, Singleton<UIWindowManager>.instance.m_uiCamera, out localPos))
			{
				// Divides by the unscaled rect size; for example, local x 250 on a 1000-wide rect
				// gives 0.25.
				normalized = new Vector2(localPos.x / mapTrans.rect.width, localPos.y / mapTrans.rect.height);
				Singleton<EventManager>.instance.BroadCast(EventID.EVT_MARK_ON_MAP);
				CtiCommoncmd.instance.SendMark(ESignalBtnType.MapSignal, normalized);
			}
		}
	}

	/// <summary>
	/// Raises the scale event.
	/// </summary>
	/// <param name="value">Value.</param>
	void OnScaleSliderValueChanged(float value)
	{
		// Keeps curOffset fixed across zoom: with initSize 1000x1000, value 2 and offset (0.5,
		// 0.5), the position becomes (-1000, -1000).
		curScaleValue = value;
		Vector2 expectedSize = config.initSize * value;
		mapTrans.localScale = Vector3.one * value;
		float curX = - expectedSize.x * curOffset.x;
		float curY = - expectedSize.y * curOffset.y;
		mapTrans.anchoredPosition = new Vector2(curX, curY);

		dangerRootTrans.localScale = mapTrans.localScale;
		dangerRootTrans.anchoredPosition = mapTrans.anchoredPosition;

		signalRootTrans.localScale = mapTrans.localScale;
		signalRootTrans.anchoredPosition = mapTrans.anchoredPosition;

		// Marks and circle lines are scaled by the inverse so they keep the same screen size at
		// any zoom.
		markCollection.SetScale(1 / curScaleValue);
		airDropMarkPool.SetScale(1 / curScaleValue);
		innerPoiCircle.WidthScale = 1 / curScaleValue;
		outerPoiCircle.WidthScale = 1 / curScaleValue;

		isMapDirty = true;
	}

	protected override void UpdateMap(GameObject attachedTarget, float deltaTime)
	{
		if(IsActive){
			// Only touches inside the mask that are still down count toward a pinch.
			touchList.Clear();
			if(Input.touches.Length >= 2){
				for(int i=0; i<Input.touches.Length; i++){
					Touch touch = Input.GetTouch(i);
					if(touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary){
						if(RectTransformUtility.RectangleContainsScreenPoint(maskTrans, touch.position, UIWindowManager.instance.m_uiCamera)){
							touchList.Add(touch);
						}
					}
				}
			}

			if(touchList.Count == 2){
				var t0 = touchList[0];
				var t1 = touchList[1];

				// Exactly two valid touches are needed; any other count resets fingerDist below.
				if(fingerDist<0){
					fingerDist = Vector2.Distance(t0.position, t1.position);
				}else{
					var newFingerDist = Vector2.Distance(t0.position, t1.position);
					// Maps the change in finger spread, taken as a share of screen width, onto the
					// slider range. With range 1–3 and a spread gain of 270 px on a 1080-wide
					// screen, the value rises by 0.5. Setting value fires
					// OnScaleSliderValueChanged.
					scaleSlider.value = Mathf.Clamp(scaleSlider.value + (scaleSlider.maxValue - scaleSlider.minValue) * (newFingerDist - fingerDist) / Screen.width, scaleSlider.minValue, scaleSlider.maxValue);

					fingerDist = newFingerDist;
				}
			}else{
				fingerDist = -1;
			}
		}
		Vector2 fullSize = new Vector2(mapTrans.rect.width, mapTrans.rect.height) * curScaleValue;
		Vector2 expectedSize = fullSize;
		Vector2 tarPos = mapTrans.anchoredPosition;
		// Clamps the position so the mask never shows past the map edges: with a scaled width of
		// 2000 and a half mask of 400, x stays within [-1600, -400].
		if (tarPos.x > -config.halfMaskSize.x)
		{
			tarPos.x = -config.halfMaskSize.x;
		}
		else if (tarPos.x < -expectedSize.x + config.halfMaskSize.x)
		{
			tarPos.x = -expectedSize.x + config.halfMaskSize.x;
		}
		if (tarPos.y > -config.halfMaskSize.y)
		{
			tarPos.y = -config.halfMaskSize.y;
		}
		else if (tarPos.y < -expectedSize.y + config.halfMaskSize.y)
		{
			tarPos.y = -expectedSize.y + config.halfMaskSize.y;
		}

		//just for special usage: to clean position of mark.
		if((tarPos - preMapPos).sqrMagnitude > 1 || isMapDirty){
			mapTrans.anchoredPosition = tarPos;
			dangerRootTrans.anchoredPosition = tarPos;
			signalRootTrans.anchoredPosition = tarPos;
			preMapPos = tarPos;
		}
		// Recomputed from the clamped position so the next zoom starts from what is actually
		// shown.
		curOffset = new Vector2(-tarPos.x / expectedSize.x, -tarPos.y / expectedSize.y);

		// Auto parachute logic runs until landing.
		if(!CtiUtility.IsTitanMode() && !autoParachute.autoPara_Land){
			autoParachute.UpdateLogic();
		}
		//更新安全区线
		if (safeCircle != null && poisonCircle != null) //必须要有毒
		{
			// The world x and z axes are projected onto the canvas plane.
			Vector2 playerPos  = new Vector2(attachedTarget.transform.position.x, attachedTarget.transform.position.z) * scale2Canvas;
			Vector2 toTar = playerPos - (safeCircle.position *scale2Canvas);
			float curLineDist = toTar.magnitude;
			//若在安全区里则不显示安全区线
			if (curLineDist > safeCircle.radius * scale2Canvas) //在安全区外
			{
				//计算朝向
				float zAngle = Mathf.Atan(toTar.y / toTar.x) * 180 / Mathf.PI + 180;
				if (toTar.x < 0)
					zAngle += 180;
				lineTrans.localEulerAngles = new Vector3(0, 0, zAngle);
				// Line length equals the distance to the safe circle centre.
				lineTrans.sizeDelta = new Vector2(curLineDist, lineTrans.sizeDelta.y);
				lineTrans.anchoredPosition = playerPos;
				lineTrans.gameObject.SetActiveSafely(true);
			} else
			{
				lineTrans.gameObject.SetActiveSafely(false);
			}
		}
		// Cleared last so each change forces only one reposition.
		isMapDirty = false;
	}

}
