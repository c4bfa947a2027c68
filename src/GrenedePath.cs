/*
 * Draws the predicted flight of a thrown grenade from the host player's muzzle. Show and hide
 * events toggle the object. While it is active, Update reruns the prediction every frame from the
 * velocity, radius and drag cached by the show event, stepping the motion in 0.1 s slices. Each
 * slice is sphere-cast against hit geometry, then the points fill the line renderer and an end
 * marker is placed at any impact point.
 */
using Chiji.Game.Player;
using Chiji.Gameplay.Utilities;
using Chiji.Util;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GrenedePath : MonoBehaviour
{
	private enum EObject
	{
		LineRenderer,
		EndObj
	}

	private const float minHeight = -100f;

	private Vector3 gravityVec = new Vector3(0f, -9.8f, 0f);

	private LineRenderer lineRenderer;

	private GameObject endObj;

	private List<Vector3> points = new List<Vector3>();

	private Vector3 prePoint;

	private float checkTime = 0.1f;

	private RaycastHit hit;

	private Vector3 cachedVelocity;

	private float radius;

	private float drag;

	private void Awake()
	{
		GameObjectInventory component = base.GetComponent<GameObjectInventory>();
		// Inventory slots 0 and 1 match the EObject order: line renderer, then end marker.
		this.lineRenderer = component.GetComponent<LineRenderer>(0, false);
		this.endObj = component.Get(1);
		base.gameObject.SetActiveSafely(false);
		Singleton<EventManager>.instance.RegisterListener<Vector3, float, float>(EventID.HostActor_GrenedePath_Show, new Action<Vector3, float, float>(this.OnPathShow));
		Singleton<EventManager>.instance.RegisterListener(EventID.HostActor_GrenedePath_Hide, new Action(this.OnPathHide));
	}

	private void OnDestroy()
	{
		Singleton<EventManager>.instance.RemoveListener<Vector3, float, float>(EventID.HostActor_GrenedePath_Show, new Action<Vector3, float, float>(this.OnPathShow));
		Singleton<EventManager>.instance.RemoveListener(EventID.HostActor_GrenedePath_Hide, new Action(this.OnPathHide));
	}

	private void OnPathShow(Vector3 velocity, float radius, float drag)
	{
		base.gameObject.SetActiveSafely(true);
		this.cachedVelocity = velocity;
		this.radius = radius;
		// Drag is stored ten times larger; at 0.1 s per step, this takes the received drag value
		// off the speed on each step.
		this.drag = drag * 10f;
		// Draws the path at once instead of waiting for the next frame.
		this.Update();
	}

	private void OnPathHide()
	{
		base.gameObject.SetActiveSafely(false);
	}

	private void Update()
	{
		if (!CtiUtility.IsHostPlayerValid())
		{
			return;
		}
		Vector3 vector = this.cachedVelocity;
		CtiPlayerHandle hostPlayer = Singleton<CtiPlayerManager>.instance.HostPlayer;
		Vector3 vector2 = hostPlayer.playerEntity.playerController.footPosition + hostPlayer.playerEntity.entityData.muzzleOffset;
		this.points.Clear();
		this.points.Add(vector2);
		this.prePoint = vector2;
		bool flag = false;
		// Stops at the first hit or once a point falls below height -100, so a throw that never
		// hits anything still ends.
		while (this.prePoint.y > -100f && !flag)
		{
			vector -= this.drag * this.checkTime * vector.normalized;
			vector += this.gravityVec * this.checkTime;
			Vector3 vector3 = this.prePoint + vector * this.checkTime;
			if (Physics.SphereCast(this.prePoint, this.radius, (vector3 - this.prePoint).normalized, out this.hit, (vector3 - this.prePoint).magnitude, LayerMaskCache.GetLayerMask(ELayerMaskType.ObjectHit)))
			{
				// Moves the end back off the surface by the radius, so the point is where the
				// sphere's center stops.
				vector3 = this.hit.point + this.hit.normal * this.radius;
				flag = true;
			}
			this.points.Add(vector3);
			this.prePoint = vector3;
		}
		this.lineRenderer.SetVertexCount(this.points.Count);
		this.lineRenderer.SetPositions(this.points.ToArray());
		// The texture repeats once per point along the line.
		this.lineRenderer.material.mainTextureScale = new Vector2((float)this.points.Count, 1f);
		if (this.endObj != null)
		{
			if (flag)
			{
				this.endObj.SetActiveSafely(true);
				this.endObj.transform.position = this.prePoint;
				// The marker faces along the velocity at the last step.
				this.endObj.transform.forward = vector.normalized;
			}
			else
			{
				this.endObj.SetActiveSafely(false);
			}
		}
	}
}
