/*
 * Draws a scrolling compass strip that turns with the heading of whatever the battle camera
 * follows. Init fills two pools with labelled cells: letters every 45 degrees and numbers in
 * between, laid out twice so the strip covers a full turn on both sides of its origin. Each frame,
 * Update reads the followed entity, or its airplane before it spawns. It writes heading, position
 * and inverse rotation into one context instance that the signal mark and sound widgets also
 * received. It then slides both pools so the current heading sits at the strip origin.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Chiji.Util;
using Chiji.Game;
using Chiji.Gameplay.Utilities;

/// <summary>
/// Per-frame view state held by reference: the compass fills it in Update, and the signal mark and
/// sound widgets are given this same instance in Init.
/// </summary>
public class DirectionRoolContext{
	public float dir;
	public float midWidth;
	public float sideWidth;
	public Vector3 centerPos;
	public Quaternion inverseRotation;
}

namespace Chiji.Gameplay.UI
{
	public class DirectionRoolWidget : UIComponent
	{
		private enum EWidget
		{

			DirPool = 0,
			DegreePool,
			SignalRoot,
			Mask,
			LeftSide,
			RightSide,
			SoundRoot,
		}

		const int DeltaDegree = 15;
		const int MaxCellCount = 24; //360/15
		const int DirCount = 8;
		const int DegCount = 16;
		const int CellCountPerDir = 3;
		const int ShowDegRange = 180;
		/// <summary>
		/// Each full 24-cell turn is laid out this many times, so the pools hold CopyCount times 8
		/// letter cells and CopyCount times 16 number cells.
		/// </summary>
		const int CopyCount = 2;

		SignalMarkCollection markCollection;
		BattleRoolSoundSignalWidget soundWidget;

		SimpleObjPool dirPool;
		SimpleObjPool degPool;
		RectTransform maskTrans;

		List<DirCell> dirCellList = new List<DirCell>(DegCount);
		List<DirCell> degCellList = new List<DirCell>(CopyCount * DegCount);

		DirectionRoolContext context = new DirectionRoolContext();

		protected override bool Init()
		{
			GameObjectInventory go = GetComponent<GameObjectInventory>();
			dirPool = go.GetComponent<SimpleObjPool>((int)EWidget.DirPool);
			// Sixteen slots match 8 letter cells per copy times two copies, exactly what InitCells
			// fetches from this pool.
			dirPool.Init(DegCount, OnDirObjInit);

			degPool = go.GetComponent<SimpleObjPool>((int)EWidget.DegreePool);
			// Thirty-two slots match the 16 numbered cells per copy times two copies.
			degPool.Init(CopyCount * DegCount, OnDegObjInit);

			maskTrans = go.GetComponent<RectTransform>((int)EWidget.Mask);

			context.midWidth = (transform as RectTransform).rect.width;
			context.sideWidth = go.GetComponent<RectTransform>((int)EWidget.LeftSide).rect.width;

			markCollection = go.AddComponent<SignalMarkCollection>((int)EWidget.SignalRoot);
			markCollection.Initialize(m_window, context);

			soundWidget = go.AddComponent<BattleRoolSoundSignalWidget>((int)EWidget.SoundRoot);
			soundWidget.Initialize(m_window, context);

			InitCells();

			return base.Init();
		}

		private object OnDirObjInit(GameObject go)
		{
			DirCell cell = go.AddComponent<DirCell>();
			cell.Initialize(m_window);

			dirCellList.Add(cell);
			return cell;
		}

		private object OnDegObjInit(GameObject go)
		{
			DirCell cell = go.AddComponent<DirCell>();
			cell.Initialize(m_window);

			degCellList.Add(cell);
			return cell;
		}

		static string[] DirStrs = new[]{"N", "NE", "E", "SE", "S", "SW", "W", "NW"};

		void InitCells()
		{
			bool isForward = true;
			for (int j = 0; j < CopyCount; j++)
			{
				for(int i=0; i < MaxCellCount; i++)
				{
					DirCell degCell = null;
					int deg = i * DeltaDegree;
					// Every third 15-degree step (0, 45, 90, ...) is a compass point taken from
					// the letter pool, and i / 3 picks its label; for example, i = 6 gives 90
					// degrees and "E".
					if (i % CellCountPerDir == 0)
					{
						degCell = dirPool.FetchComponent<DirCell>();
						degCell.Set(deg, DirStrs[i / CellCountPerDir]);
					}
					else
					{
						degCell = degPool.FetchComponent<DirCell>();
						degCell.Set(deg);
					}
					// One mask width spans 180 degrees, so x = width * deg / 180; with width 360,
					// the 90-degree cell sits at x = 180.
					Vector3 degPos = maskTrans.rect.width * deg / ShowDegRange * Vector3.right;
					if(!isForward){
						// The second copy shifts left by twice the mask width, a full 360 degrees,
						// so with width 360 its 0-degree cell lands at -720 and its 345-degree
						// cell at -30, filling the negative side.
						degPos.x -= maskTrans.rect.width/2 * 360 * CopyCount / ShowDegRange;
					}
					degCell.transform.localPosition = degPos;
				}
				isForward = false;
			}
		}

		protected override void OnEndOfInit()
		{
			Singleton<EventManager>.instance.BroadCast(EventID.AreaCircle_RequestUpdate);
		}

		private enum EDirText
		{
			DegText = 0
		}
		private class DirCell : UIComponent{
			float degree;
			Text degText;

			float prePos;

			RectTransform parentRect;

			protected override bool Init(){
				GameObjectInventory go = GetComponent<GameObjectInventory>();
				degText = go.GetComponent<Text>((int)EDirText.DegText);
				parentRect = transform.parent as RectTransform;
				return base.Init();
			}

			public void Set(int degree, string str = ""){
				this.degree = degree;
				// Cells given no label show their degree as a number.
				if(string.IsNullOrEmpty(str))
					degText.text = Singleton<Chiji.Gameplay.Utilities.NumericStringManager>.instance.GetNumber(degree);
				else
					degText.text = str;
			}

		}
		private void Update(){
			if(!Singleton<CameraSystem>.instance.IsBattleCameraValid()){
				return;
			}
			var myEntity = Singleton<CameraSystem>.instance.battleCamera.AttachedEntity;
			if(!CtiUtility.IsEntityValid(myEntity)){
				return;
			}

			Vector3 pos = myEntity.cachedTrans.position;
			Vector3 angle = myEntity.cachedTrans.eulerAngles;

			//如果在坐飞机且拿到了飞机对象，则用飞机的对象计算，而不是玩家自己
			if(myEntity.gameState == Chiji.Game.Player.EPlayerGameState.E_PLAYER_GS_NOT_SPAWNED && 
				CtiGameplayFramework.instance.m_airplane != null &&
				CtiGameplayFramework.instance.m_airplane.transform != null)
			{
				pos = CtiGameplayFramework.instance.m_airplane.transform.position;
				// Airplane and player rotations are added component-wise as Euler angles before
				// being turned into a rotation.
				angle = CtiGameplayFramework.instance.m_airplane.transform.eulerAngles + myEntity.cachedTrans.eulerAngles;
			}

			Quaternion inverseRotation = Quaternion.Inverse(Quaternion.Euler(angle));


			// The raw yaw goes into the context, not the restricted value computed below.
			context.dir = angle.y;
			context.centerPos = pos;
			context.inverseRotation = inverseRotation;


			float localAngle = AngleUtility.RestrictInnerAngle(angle.y);
			// Pools move only when the restricted yaw changes by more than one degree, so small
			// jitter leaves the strip still.
			if(Mathf.Abs(localAngle - preEulerY) > 1){
				preEulerY = localAngle;
				// Shifting by -width * angle / 180 brings the current heading's cell to the pool
				// origin; with yaw 90 and width 360, both pools move to x = -180, where the E cell
				// placed at 180 now lines up.
				Vector3 pPos = new Vector3(maskTrans.rect.width * -localAngle / ShowDegRange, 
					dirPool.transform.localPosition.y, 
					0);
				dirPool.transform.localPosition = pPos;
				degPool.transform.localPosition = pPos;
			}
		}
		/// <summary>
		/// Starts at 360, so the first frame whose restricted yaw is more than one degree away
		/// repositions the pools.
		/// </summary>
		private float preEulerY = 360;
	}
}
