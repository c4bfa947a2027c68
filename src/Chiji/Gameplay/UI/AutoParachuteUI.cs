/*
 * Runs the auto-parachute part of the drop UI. It draws the flight route, its corridor edges, a
 * recommended landing spot and the computed jump point on a map canvas, and it triggers the jump
 * once the airplane passes that point. Handlers added by RegisterListener feed it: the airplane's
 * begin-fly event sets the route, map signal draws set a custom target, and parachute begin and
 * land events switch phases. Initialize must run first to cache the images and panel children;
 * UpdateLogic then runs each frame, first for the airplane phase, then for the parachute phase,
 * then to refresh button text. World positions are 2D points taken from the x and z of 3D vectors.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Gameplay.UI;
using Chiji.Game;
using Chiji.Game.Data;
using Chiji.Game.View;
using Chiji.Game.Player;
using io.dranonix.chiji.fbs;
using Chiji.Game.Entity;
using Chiji.Network;
using Chiji.cache.proxy_model;

namespace Chiji.Gameplay.UI
{
public class AutoParachuteUI
{
	public const float	s_world_min_threhold= 10.0f;//自动开伞过程中，比较飞机与起跳点的世界坐标
	public const float	s_parachute_min		= 100.0f;//可定制跳伞位置最小半径
	/// <summary>
	/// Subtracted from the start-to-forced-jump distance to get AirplaneForceJumpDistance, so an
	/// automatic jump point is capped 200 units short of the forced jump point.
	/// </summary>
	public const float	s_force_jump		= 200.0f;
	public const float	s_parachute_range	= 1000.0f;//可定制跳伞位置半径
	public const float	s_map_world_size	= 3000.0f;//OverviewMap上世界坐标大小
	public const float	s_diagonal_length	= 4242.0f;//OverviewMap对角线长度 
	public const float	s_begin_range		= 1500.0f;//机上小地图起点圆圈以内，计算推荐点时被忽略
	public const float	s_parachute_begin_drop=  70.0f;//跳伞开伞下落距离警戒线
	public Vector3 PlayerChoosePos;
	/// <summary>
	/// Multiplier from world units to canvas local units. It is not assigned in this class, so it
	/// must be set before any SetImagePos or SetLinePos call; ui2World divides by it.
	/// </summary>
	public float scale2Canvas;
	private Vector2 AirplaneStart;
	private Vector2 AirplaneEnd;
	private Vector2 AirplaneForceJump;
	private Vector2 AirplaneDir;
	/// <summary>
	/// Straight-line distance from route start to the forced jump point minus s_force_jump; used as
	/// the upper limit for distances measured along the route.
	/// </summary>
	private float AirplaneForceJumpDistance;

	/// <summary>
	/// Point the automatic flight aims for: the recommended spot on begin-fly, then whichever spot
	/// the recommend or custom button picked.
	/// </summary>
	private Vector2 world_TargetPos;
	private Vector2 world_RecommandPos;
	private Vector2 world_PlayerChoosePos;
	/// <summary>
	/// During the airplane phase this is the projected point on the route; OnParachuteBegin
	/// overwrites it with the player's real position at the jump.
	/// </summary>
	public Vector2 world_JumpPos;

	public GameObject objAirLine;
	public GameObject objParachutePanel;
	public GameObject objParachuteTexts;
	private GameObject objBigMap;

	public Image img_AirLineBG;
	public Image img_EdgeLeft;
	public Image img_EdgeRight;
	public Image img_line_AirPlane;
	public Image img_line_ToTarget;
	public Image img_JumpPos;
	public Image img_RecommandPos;

	/// <summary>
	/// Set only by a host-player map signal while auto mode is off, and cleared when that signal is
	/// erased.
	/// </summary>
	public bool world_player_choosed = false;
	public EAutoParaState para_state = EAutoParaState.e_None;
	private E_AUTO_TYPE eAutoType = E_AUTO_TYPE.E_NONE;
	public bool airplaneBeginFlyed = false;
	public bool inParachute = false;
	public bool autoParaEnable = false;
	public bool autoPara_JumpPos_Arrive = false;
	public bool autoPara_TargetPos_Arrive = false;
	public bool autoPara_Land = false;

	private GameObject frame_recommend;
	private GameObject frame_custom;
	private GameObject parachuteBigBtn;
	private GameObject parachuteBigBtn_text2;
	private LocalizationText txt_big_btn;
	private Image img_recommend;
	private Image img_custom;
	private Sprite sprite_normal;
	private Sprite sprite_grey;
	private Sprite sprite_other;
	private Image btn_custom;
	private Image self_mark;
	private LocalizationText txt_custom_btn;
	private LocalizationText txt_recommend_btn;
	private LocalizationText txt_custom_tip;
	private DelayHide delayHide;
	private LocalizationText txt_auto_para_up;
	private LocalizationText txt_auto_para_down;

	/// <summary>
	/// If either required object is null, it returns before anything is cached, and later calls
	/// will meet null fields. Child lookups depend on the exact child names under AirLine, and
	/// InitParachutePanel needs objParachutePanel and objParachuteTexts already assigned.
	/// </summary>
	public void Initialize(GameObject AirLine,GameObject ParachutePanel,GameObject ParachuteOpenBtn,GameObject BigMap)
	{
		if (null == AirLine || null == ParachutePanel)
		{
			return;
		}
		setAutoParaState (EAutoParaState.e_None);
		objBigMap = BigMap;
		objAirLine			= AirLine;
		objParachutePanel	= ParachutePanel;
		objParachuteTexts	= ParachuteOpenBtn;
		img_AirLineBG		= AirLine.FindChildComponent<Image> ("AirLineBg");
		img_EdgeLeft		= AirLine.FindChildComponent<Image>("EdgeLeft");
		img_EdgeRight		= AirLine.FindChildComponent<Image> ("EdgeRight");
		img_line_AirPlane	= AirLine.FindChildComponent<Image> ("Airplane");
		img_line_ToTarget	= AirLine.FindChildComponent<Image> ("ToTarget");
		img_JumpPos			= AirLine.FindChildComponent<Image> ("JumpPos");
		img_RecommandPos	= AirLine.FindChildComponent<Image> ("Recommand");
		objAirLine.SetActiveSafely (false);
		objParachutePanel.SetActiveSafely (false);
		objParachuteTexts.SetActiveSafely (false);
		img_JumpPos.SetActiveSafely (false);
		img_line_ToTarget.SetActiveSafely (false);
		InitParachutePanel ();
	}
	/// <summary>
	/// Each registration has a matching removal in RemoveListener with the same handler and type
	/// arguments; keep the two lists in step.
	/// </summary>
	public void RegisterListener()
	{
		EventManager.instance.RegisterListener (EventID.AutoParachute_Show_Warn, ShowCannotPlayerControl);
		EventManager.instance.RegisterListener (EventID.EVT_PARACHUTE, OnParachuteBegin);
		EventManager.instance.RegisterListener (EventID.EVT_PARACHUTE_LANDED, OnParachuteEnd);
		EventManager.instance.RegisterListener<Vector3,Vector3,Vector3> (EventID.EVT_AIRPLANE_BEGINFLY, OnAirplaneBeginFly);
		EventManager.instance.RegisterListener (EventID.BattleMap_BigMap_Close, OnBigMapClose);
		EventManager.instance.RegisterListener (EventID.BattleMap_BigMap_Open, OnBigMapOpen);
		EventManager.instance.RegisterListener<int,Vector2> (EventID.BattleMap_ClickableSignal_Draw, OnSignalDraw);
	}
	public void RemoveListener()
	{
		EventManager.instance.RemoveListener (EventID.AutoParachute_Show_Warn, ShowCannotPlayerControl);
		EventManager.instance.RemoveListener (EventID.EVT_PARACHUTE, OnParachuteBegin);
		EventManager.instance.RemoveListener (EventID.EVT_PARACHUTE_LANDED, OnParachuteEnd);
		EventManager.instance.RemoveListener<Vector3,Vector3,Vector3>(EventID.EVT_AIRPLANE_BEGINFLY, OnAirplaneBeginFly);
		EventManager.instance.RemoveListener (EventID.BattleMap_BigMap_Close, OnBigMapClose);
		EventManager.instance.RemoveListener (EventID.BattleMap_BigMap_Open, OnBigMapOpen);
		EventManager.instance.RemoveListener<int,Vector2> (EventID.BattleMap_ClickableSignal_Draw, OnSignalDraw);
	}
	/// <summary>
	/// Starts the airplane phase, storing the route in 2D and drawing the static map lines.
	/// Direction is normalized once here; if start and end coincide it becomes zero and every
	/// along-route projection collapses to zero.
	/// </summary>
	void OnAirplaneBeginFly(Vector3 start,Vector3 end,Vector3 forceJump)
	{
		objAirLine.SetActiveSafely (true);
		objParachutePanel.SetActiveSafely (true);
		objParachuteTexts.SetActiveSafely (true);
		parachuteBigBtn.SetActiveSafely (true);
		airplaneBeginFlyed = true;
		//两条UI直线两个固定点坐标，飞机和目的点不是固定的
		AirplaneStart.x		= start.x;
		AirplaneStart.y		= start.z;
		AirplaneEnd.x		= end.x;
		AirplaneEnd.y		= end.z;
		AirplaneForceJump.x	= forceJump.x;
		AirplaneForceJump.y	= forceJump.z;
		Vector2 dir = AirplaneForceJump - AirplaneStart;
		AirplaneForceJumpDistance = dir.magnitude - s_force_jump;
		AirplaneDir = AirplaneEnd - AirplaneStart;
		AirplaneDir.Normalize ();
		//航线
		SetLinePos (AirplaneStart, AirplaneEnd, img_line_AirPlane);
		//空域
		Vector2 BGStart	= AirplaneEnd - AirplaneDir * 4342.0f;
		Vector2 BGEnd	= AirplaneStart + AirplaneDir * 4342.0f;
		SetLinePos (BGStart, BGEnd, img_AirLineBG);
		//左右航线
		Vector3 a = new Vector3 (AirplaneDir.x, 0, AirplaneDir.y);
        // Crossing the horizontal route direction with up gives a horizontal perpendicular; the
        // edge lines are offset s_parachute_range to each side, the same band GenerateRecommandPos
        // uses to accept spots.
        Vector3 b = Vector3.Cross(a, Vector3.up);
        Vector2 p = new Vector2(b.x, b.z);
		p.Normalize ();
		Vector2 ps = BGStart + p * s_parachute_range;
		Vector2 pe = BGEnd + p * s_parachute_range;
		SetLinePos (ps, pe, img_EdgeLeft);
		ps = BGStart - p * s_parachute_range;
		pe = BGEnd - p * s_parachute_range;
		SetLinePos (ps, pe, img_EdgeRight);
		//推荐位置
		world_RecommandPos = GenerateRecommandPos ();
		world_TargetPos = world_RecommandPos;
		SetImagePos (world_RecommandPos,img_RecommandPos);
	}

	/// <summary>
	/// Called each frame; each of the two phase updates returns early unless its own inParachute
	/// and autoParaEnable conditions hold.
	/// </summary>
	public void UpdateLogic()
	{
		UpdateInAirplane ();
		UpdateInParachute ();
		UpdateText ();
	}
	private Vector2 _wAirplanePos;
	private Vector2 _wPlayerPos;
	/// <summary>
	/// Projects the target onto the route to find the jump distance d. Example: start (0,0),
	/// direction (1,0), target (800,300) gives d = 800 and jump point (800,0); with
	/// AirplaneForceJumpDistance 600, d is clamped to 600 and the jump point is (600,0).
	/// </summary>
	private void UpdateInAirplane()
	{
		//落地后，再次进入空中，必须重新选择
		if (inParachute || !autoParaEnable)
		{
			return;
		}
		//更新飞机点和起跳点，飞机飞行中，更新推荐点
		CtiAirPlane airplane = CtiGameplayFramework.instance.m_airplane;
		if (null == airplane)
		{
			return;
		}
		_wAirplanePos.x = airplane.transform.position.x;
		_wAirplanePos.y = airplane.transform.position.z;
		Vector2 targetDir = world_TargetPos - AirplaneStart;
		float d = Vector2.Dot (targetDir, AirplaneDir);
		//目标点不在飞机航线上
		if (d < 0.0f)
		{
			// For a target behind the start, d becomes the airplane's current distance minus 10,
			// so the distance check below passes on this frame and the jump fires at once.
			d = (_wAirplanePos - AirplaneStart).magnitude - s_world_min_threhold;
		}
		//如果跳伞点超过强制跳伞位置
		if (d > AirplaneForceJumpDistance)
		{
			d = AirplaneForceJumpDistance;
		}
		world_JumpPos = AirplaneStart + d * AirplaneDir;
		Vector2 a2p = _wAirplanePos - AirplaneStart;
		if (autoParaEnable)
		{
			img_JumpPos.SetActiveSafely (true);
			SetImagePos (world_JumpPos, img_JumpPos);
			img_line_ToTarget.SetActiveSafely (true);
			SetLinePos (world_JumpPos, world_TargetPos, img_line_ToTarget);
			// Compares straight distance from route start with d; this runs each frame until the
			// jump happens, because DoAutoParachute returns without acting while parachuting is
			// not allowed.
			if (a2p.magnitude > d)
			{
				DoAutoParachute ();
			}
		}
	}
	/// <summary>
	/// Draws the line from the falling player to the target and decides when horizontal travel is
	/// done. Example: jump (600,0), target (800,300) give a jump-to-target length of about 360.6,
	/// so arrival is declared once the player is more than about 290.6 from the jump point.
	/// </summary>
	private void UpdateInParachute()
	{
		if (!autoParaEnable || !inParachute )
		{
			return;
		}
		if (Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity == null)
		{
			return;
		}
		if (autoPara_TargetPos_Arrive)
		{
			img_line_ToTarget.SetActiveSafely (false);
			return;
		}
		_wPlayerPos.x = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.cachedTrans.position.x;
		_wPlayerPos.y = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.cachedTrans.position.z;
		img_line_ToTarget.SetActiveSafely (true);
		SetLinePos (_wPlayerPos, world_TargetPos, img_line_ToTarget);
		Vector2 j2t = world_TargetPos - world_JumpPos;
		if ((_wPlayerPos - world_JumpPos).magnitude + s_parachute_begin_drop > j2t.magnitude)
		{
			// Once set, this flag makes later frames only hide the target line, and the state
			// stays at vertical descent.
			autoPara_TargetPos_Arrive = true;
			setAutoParaState (EAutoParaState.e_Move_Y);
		}
	}
	/// <summary>
	/// Does nothing unless the fight scene model exists and allows parachuting. Otherwise it hands
	/// the target to the airplane with y set to 0, issues the parachute command and closes the big
	/// map.
	/// </summary>
	private void DoAutoParachute()
	{
		var chijiFight = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM();
		if (chijiFight == null || !chijiFight.allowParachute)
		{
			return;
		}
		CtiAirPlane airplane = CtiGameplayFramework.instance.m_airplane;
		if (null == airplane)
		{
			return;
		}
		airplane.EnableAutoParachute (true, new Vector3(world_TargetPos.x,0.0f,world_TargetPos.y));
		CtiCommoncmd.instance.Parachute (1, false);
		broadcastUIEvent (EventID.BattleMap_BigMap_Close);
	}
	/// <summary>
	/// Only the host player's signals count. posScale is a fraction of the land size, and a
	/// negative component marks removal of the signal.
	/// </summary>
	private void OnSignalDraw(int playerId,Vector2 posScale)
	{
		if (playerId != Singleton<CtiPlayerManager>.instance.HostPlayerID)
		{
			return;
		}
		if (posScale.x < 0 || posScale.y < 0)
		{
			EraseSignal ();
		}
		else
		{
			MarkSignal (posScale);
		}
	}
	private void MarkSignal(Vector2 pos)
	{
		// The broadcast happens even in auto mode; the early return below then keeps the stored
		// custom spot unchanged while auto mode is on.
		EventManager.instance.BroadCast (EventID.EVT_PARACHUTE_LOCATION_SET);

		Vector2 world = new Vector2 (pos.x * GlobalDefine.SceneLandSize.x, pos.y * GlobalDefine.SceneLandSize.y);
		if (autoParaEnable) {
			return;
		}
		world_player_choosed = true;
		frame_custom.SetActiveSafely (true);
		refreshTeamateColor (Singleton<CtiPlayerManager>.instance.HostPlayerID, self_mark);
		world_PlayerChoosePos = world;
	}
	/// <summary>
	/// Ignored while auto mode is on, so an active custom target cannot be cleared mid-flight.
	/// </summary>
	private void EraseSignal()
	{
		if (autoParaEnable) {
			return;
		}
		world_player_choosed = false;
		world_PlayerChoosePos = Vector2.zero;
	}
	/// <summary>
	/// Recording the real jump position keeps the arrival test in UpdateInParachute measured from
	/// where the player actually left the airplane. The airplane-phase map lines are hidden here.
	/// </summary>
	private void OnParachuteBegin()
	{
		inParachute = true;
		if (Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity != null) {
			world_JumpPos.x = Singleton<CtiPlayerManager> .instance.HostPlayer.playerEntity.cachedTrans.position.x;
			world_JumpPos.y = Singleton<CtiPlayerManager> .instance.HostPlayer.playerEntity.cachedTrans.position.z;
		}
		img_EdgeLeft.SetActiveSafely (false);
		img_EdgeRight.SetActiveSafely (false);
		img_line_AirPlane.SetActiveSafely (false);
		img_JumpPos.SetActiveSafely (false);
		img_AirLineBG.SetActiveSafely (false);
		objParachutePanel.SetActiveSafely (false);
		if (autoParaEnable)
		{
			setAutoParaState (EAutoParaState.e_Move_XZ);
		}
	}
	/// <summary>
	/// Resets all auto-parachute state on landing: auto mode off (which also clears the type and
	/// state), route UI hidden and the airplane's auto mode cleared.
	/// </summary>
	private void OnParachuteEnd()
	{
		//关闭开启自动模式
		inParachute = false;
		setAutoParaEnable (false);
		autoPara_Land = true;
		//关闭航线UI
		objAirLine.SetActiveSafely (false);
		objParachutePanel.SetActiveSafely (false);
		objParachuteTexts.SetActiveSafely (false);
		//飞机跳出
		CtiAirPlane airplane = CtiGameplayFramework.instance.m_airplane;
		if (null != airplane) {
			airplane.EnableAutoParachute (false, Vector3.zero);
		}
		setAutoParaState (EAutoParaState.e_None);
		//通知影子
		CtiClientEvent sg_event = Singleton<SmartReferencePool>.instance.Fetch<CtiClientEvent> (32, 4);
		sg_event.eventID = (int)GameEvent.GAME_EVENT_UPDATE_RESTING_CSND;
		sg_event.Set<bool> ("flag", false);
		CtiLocalEventService.SubmitLocalEvent (sg_event);
	}
	/// <summary>
	/// Keeps spots at least s_begin_range from the route start whose projection lies between 0 and
	/// AirplaneForceJumpDistance and whose perpendicular distance is strictly between
	/// s_parachute_min and s_parachute_range. It returns the zero vector when none qualify or the
	/// player model is missing.
	/// </summary>
	private Vector2 GenerateRecommandPos ()
	{
		//生成真正的备选的列表
		List<RecommendSpot> availableList = new List<RecommendSpot>();
		List<RecommendSpot> list = Singleton<StaticDataManager>.instance._recommendSpotList;
		for (int i = 0;i < list.Count;i++)
		{
			Vector2 spotPos = new Vector2(list[i].X,list[i].Y);
			//判断是否在半圆外
			Vector2 dir0 = spotPos - AirplaneStart;
			if (dir0.magnitude < s_begin_range)
			{
				continue;
			}
			float dot0 = Vector2.Dot (dir0, AirplaneDir);
			if (dot0 < 0.0f || dot0 > AirplaneForceJumpDistance)
			{
				continue;
			}
			Vector2 dot0Pos = AirplaneStart + AirplaneDir*dot0;
			Vector2 spotPos2Axis = spotPos - dot0Pos;
			float distance = spotPos2Axis.magnitude;
			if (distance < s_parachute_range && distance > s_parachute_min)
			{
				availableList.Add (list[i]);
			}
		}
		if (availableList.Count <= 0)
		{
			return Vector2.zero;
		}

		FightPlayerPM chijiFightPlayer = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM();
		if (chijiFightPlayer == null) {
			return Vector2.zero;
		}
		// The host ID plus every other team member ID picks the spot, so teammates sharing the
		// same member list get the same index. Example: IDs 5, 7 and 9 sum to 21; with 4 spots the
		// index is 1.
		ulong result = (ulong)Singleton<CtiPlayerManager>.instance.HostPlayerID;
		for (int i = 0;i < chijiFightPlayer.teamMembers.Count;i++) {
			if (chijiFightPlayer.teamMembers[i] == Singleton<CtiPlayerManager>.instance.HostPlayerID) {
				continue;
			}
			result += (ulong)chijiFightPlayer.teamMembers[i];
		}
		int index = (int)(result % (ulong)availableList.Count);
		Vector2 recommandPos = new Vector2 (availableList [index].X, availableList [index].Y);
		return recommandPos;
	}
	/// <summary>
	/// Only re-centres on the middle of the land and does not scale; callers multiply by
	/// scale2Canvas, while ui2World divides by it to invert both steps.
	/// </summary>
	public Vector2 world2UI(Vector2 world)
	{
		float x = world.x - GlobalDefine.SceneLandSize.x * 0.5f;
		float y = world.y - GlobalDefine.SceneLandSize.y * 0.5f;
		return new Vector2 (x, y);
	}
	public Vector2 ui2World(Vector2 ui)
	{
		float x = ui.x / scale2Canvas + GlobalDefine.SceneLandSize.x * 0.5f;
		float y = ui.y / scale2Canvas + GlobalDefine.SceneLandSize.y * 0.5f;
		return new Vector2 (x, y);
	}
	public void SetImagePos(Vector2 w_pos,Image image)
	{
		image.rectTransform.localPosition = world2UI (w_pos) * scale2Canvas;
	}
	/// <summary>
	/// Puts the image at the begin point, sets its width to the canvas length and turns its right
	/// axis along the segment. It spans begin to end only if the image's pivot is on its left edge.
	/// </summary>
	public void SetLinePos(Vector2 w_begin, Vector2 w_end, Image line)
	{
		Vector2 start = world2UI (w_begin) * scale2Canvas;
		Vector2 end = world2UI (w_end) * scale2Canvas;
		line.rectTransform.localPosition = start;
		Vector2 dir = end - start;
		line.rectTransform.sizeDelta = new Vector2 (dir.magnitude,line.rectTransform.sizeDelta.y);
		line.rectTransform.right = dir.normalized;
	}
	/// <summary>
	/// Every change is broadcast, and disabling also clears the chosen type and resets the state,
	/// so a later enable must set eAutoType again.
	/// </summary>
	void setAutoParaEnable(bool able)
	{
		autoParaEnable = able;
		EventManager.instance.BroadCast<bool> (EventID.AutoParachute_Enable_Changed, autoParaEnable);
		if (!autoParaEnable)
		{
			eAutoType = E_AUTO_TYPE.E_NONE;
			setAutoParaState (EAutoParaState.e_None);
		}
	}
	/// <summary>
	/// Listeners receive the state as an int cast of the enum.
	/// </summary>
	void setAutoParaState(EAutoParaState state)
	{
		para_state = state;
		EventManager.instance.BroadCast<int> (EventID.AutoParachute_State_Changed,(int)para_state);
	}

	/// <summary>
	/// sprite_grey comes from the recommend button's GreyBg and sprite_other from the custom
	/// button's GreyBg; UpdateText swaps these onto both buttons. A DelayHide is added to the upper
	/// tip text so tips can hide after a delay.
	/// </summary>
	void InitParachutePanel()
	{
		frame_recommend		    = objParachutePanel.FindChild("Item_recommend");
		frame_custom		    = objParachutePanel.FindChild("Item_self");
        parachuteBigBtn 	    = objParachuteTexts.FindChild("OpenAutoParaBtn");
		parachuteBigBtn_text2	= objParachuteTexts.FindChild("OpenAutoParaBtn/Text2");
		parachuteBigBtn_text2.SetActiveSafely (false);
		GameObject recommendBtn		= null;
		GameObject customBtn		= null;

		recommendBtn = frame_recommend.FindChild ("Btn");
		if (null != recommendBtn) {
			img_recommend = recommendBtn.GetComponent<Image> ();
			sprite_normal = img_recommend.sprite;
			sprite_grey = recommendBtn.FindChildComponent<Image> ("GreyBg").sprite;
			UIDragEventListener.Get (recommendBtn).SetEvent (UIEventType.PointerClick, OnBtn_EnablePara_Recommend);
			txt_recommend_btn = recommendBtn.FindChildComponent<LocalizationText> ("Text");
		}

		customBtn = frame_custom.FindChild ("Btn");
		if (null != customBtn) {
			img_custom = customBtn.GetComponent<Image> ();
			sprite_other = customBtn.FindChildComponent<Image> ("GreyBg").sprite;
			UIDragEventListener.Get (customBtn).SetEvent (UIEventType.PointerClick, OnBtn_EnablePara_Self);
			txt_custom_btn = customBtn.FindChildComponent<LocalizationText> ("Text");
			txt_custom_tip = frame_custom.FindChildComponent<LocalizationText>("bgR/Text");
		}

		frame_recommend.SetActiveSafely (true);
		frame_custom.SetActiveSafely (true);
		self_mark = objParachutePanel.FindChildComponent<Image> ("Item_self/bgL/Icon");
		txt_big_btn = parachuteBigBtn.FindChildComponent<LocalizationText> ("Text");
		txt_auto_para_down	= objParachuteTexts.FindChildComponent<LocalizationText>("Text_down");
		txt_auto_para_up	= objParachuteTexts.FindChildComponent<LocalizationText> ("Text_up");
		delayHide = txt_auto_para_up.gameObject.AddComponent<DelayHide> ();
		txt_auto_para_up.gameObject.SetActiveSafely (false);
		UIDragEventListener.Get (parachuteBigBtn).SetEvent (UIEventType.PointerClick, OnBtn_OpenParachuteBig);
	}
	/// <summary>
	/// Rebuilds button sprites and localized text ids from world_player_choosed, eAutoType,
	/// autoParaEnable and the big map's visibility. The custom button stays grey until a spot has
	/// been chosen.
	/// </summary>
	void UpdateText()
	{
		if (world_player_choosed)
		{
			txt_custom_tip.Id = 16093;
		} else {
			txt_custom_tip.Id = 16094;
		}
		if (world_player_choosed && eAutoType == E_AUTO_TYPE.E_CUSTOM)
		{
			img_custom.sprite = sprite_other;
			txt_custom_btn.Id = 16097;
		} else {
			if (!world_player_choosed)
			{
				img_custom.sprite = sprite_grey;
			}
			else
			{
				img_custom.sprite = sprite_normal;
			}
			txt_custom_btn.Id = 16096;
		}
		if (eAutoType == E_AUTO_TYPE.E_RECOMMEND)
		{
			img_recommend.sprite = sprite_other;
			txt_recommend_btn.Id = 16097;
		} else {
			img_recommend.sprite = sprite_normal;
			txt_recommend_btn.Id = 16096;
		}
		if (autoParaEnable)
		{
			txt_big_btn.Id = 16099;
			txt_auto_para_down.Id = 16098;
			parachuteBigBtn_text2.SetActiveSafely (true);
		}
		else
		{
			img_line_ToTarget.gameObject.SetActiveSafely (false);
			img_JumpPos.gameObject.SetActiveSafely (false);
			txt_big_btn.Id = 16101;
			txt_auto_para_down.gameObject.SetActiveSafely (false);
			parachuteBigBtn_text2.SetActiveSafely (false);
		}
		if (autoParaEnable && objBigMap.activeSelf)
		{
			txt_auto_para_down.gameObject.SetActiveSafely (true);
		}
		else
		{
			txt_auto_para_down.gameObject.SetActiveSafely (false);
		}
		// After the jump without auto mode the big button is hidden, and nothing in this method
		// shows it again.
		if (!autoParaEnable && inParachute) {
			parachuteBigBtn.gameObject.SetActiveSafely (false);
		}
	}

	/// <summary>
	/// Toggles recommended auto mode. A press while custom mode is active switches straight to the
	/// recommended target. Ignored once parachuting.
	/// </summary>
	private void OnBtn_EnablePara_Recommend(UIEvent e)
	{
		if (inParachute) {
			return;
		}
		if (autoParaEnable && eAutoType == E_AUTO_TYPE.E_RECOMMEND)
		{
			EventManager.instance.BroadCast (EventID.EVT_CANCEL_NAVI_RECOMMEND_SPOT);
			setAutoParaEnable (false);
		}
		else
		{
			eAutoType			= E_AUTO_TYPE.E_RECOMMEND;
			world_TargetPos		= world_RecommandPos;
			setAutoParaEnable(true);
			EventManager.instance.BroadCast (EventID.EVT_AUTO_NAVI_RECOMMEND_SPOT);
		}
	}
	/// <summary>
	/// Without a chosen spot it shows a tip for 2 seconds instead. Otherwise it toggles custom auto
	/// mode the same way as the recommend button.
	/// </summary>
	private void OnBtn_EnablePara_Self(UIEvent e)
	{
		if (inParachute) {
			return;
		}
		if (!world_player_choosed) {
			txt_auto_para_up.Id = 18086;
			delayHide.Enable (2.0f);
			return;
		}
		if (autoParaEnable && eAutoType == E_AUTO_TYPE.E_CUSTOM)
		{
			EventManager.instance.BroadCast (EventID.EVT_CANCEL_NAVI_CUSTOM_SPOT);
			setAutoParaEnable (false);
		}
		else
		{
			eAutoType			= E_AUTO_TYPE.E_CUSTOM;
			world_TargetPos		= world_PlayerChoosePos;
			setAutoParaEnable(true);
			EventManager.instance.BroadCast (EventID.EVT_AUTO_NAVI_CUSTOM_SPOT);
		}
	}
	/// <summary>
	/// When idle it opens the big map; when auto mode is on it cancels it. Both branches can't run
	/// in the same press because the first requires auto mode off.
	/// </summary>
	private void OnBtn_OpenParachuteBig(UIEvent e)
	{
		if (!inParachute && !autoParaEnable)
		{
			broadcastUIEvent (EventID.BattleMap_BigMap_Open);
		}
		if (autoParaEnable)
		{
			EventManager.instance.BroadCast (EventID.EVT_CANCEL_AUTO_NAVI_AFTER_PARACHUTING);
			setAutoParaEnable (false);
		}
	}
	private void OnBigMapClose(UIEvent e)
	{
		parachuteBigBtn.SetActiveSafely (true);
		txt_auto_para_down.gameObject.SetActiveSafely (false);
	}
	private void OnBigMapOpen(UIEvent e)
	{
		parachuteBigBtn.SetActiveSafely (false);
	}
	/// <summary>
	/// Tints the image with the colour at the player's index in the team list; an unknown player or
	/// an index beyond the colour table leaves the colour unchanged.
	/// </summary>
	private void refreshTeamateColor(int PlayerUId,Image img)
	{
		var chijiFightPlayer = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM();
		if (chijiFightPlayer == null || chijiFightPlayer.teamMembers == null) {
			return;
		}
		int idx = chijiFightPlayer.teamMembers.IndexOf(PlayerUId);
		if (idx < 0 || idx >= GlobalDefine.TeamMemberColor.Length )
        {
            return;
        }
        img.color = GlobalDefine.TeamMemberColor[idx];
	}
	public void ShowCannotMarkSignal()
	{
		txt_auto_para_up.Id = 18084;
		delayHide.Enable (2.0f);
	}
	public void ShowCannotPlayerControl()
	{
		txt_auto_para_up.Id = 18087;
		delayHide.Enable (2.0f);
	}
	/// <summary>
	/// The pooled event is released right after the broadcast, so listeners must not keep a
	/// reference to it.
	/// </summary>
	void broadcastUIEvent(EventID eventId)
	{
		UIEvent uiEvent = Singleton<SmartReferencePool>.instance.Fetch<UIEvent> (32,4);
		EventManager.instance.BroadCast (eventId, uiEvent);
		uiEvent.Release ();
	}
}
}
