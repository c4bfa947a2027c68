/*
 * Lets an entity take a steering, seat or titan-entry spot on an owner entity, and later leave it.
 * Awake stores the spot's local pose, and each OnEnter puts that pose back. OnEnter then leaves
 * any earlier linked entity and asks the incoming entity's activity to start a ride ability; for
 * the steer spot, the owner's weapon module is deployed, and OnExit holsters it. An entering actor
 * controller stops colliding with the owner's solid colliders. Leaving tries the exit points for a
 * clear, grounded spot and turns those collisions back on.
 */
using UnityEngine;
using com.ootii.Actors;
using Chiji.Game.Entity;

namespace Chiji.Game.Player
{
    public class ActionPoint : MonoBehaviour
    {
        /// <summary>
        /// The numeric values (steer 0, seats 1 to 5, titan 6) are what gets passed to
        /// Ride_AbilityStopped as an int.
        /// </summary>
        public enum Action_Type
        {
            E_Vehicle_Steer = 0,
            E_Vehicle_Seat_0,
            E_Vehicle_Seat_1,
            E_Vehicle_Seat_2,
            E_Vehicle_Seat_3,
            E_Vehicle_Seat_4,
            E_Titan_Enter,
        }
        public Action_Type m_ActionType;
        /// <summary>
        /// Exit candidates in this transform's local space, turned into world positions with
        /// localToWorldMatrix; when empty, the transform's own position is the only candidate.
        /// </summary>
        public Vector3[] points;
        protected CtiEntityWrapper _owner;
        public Transform _cacheTransform;

        public CtiEntityWrapper _linkEntity;
        /// <summary>
        /// Local pose taken in Awake, so OnEnter can undo any drift of this transform.
        /// </summary>
        private Vector3 _localPos;
        private Quaternion _localQuaterion;

        public CtiEntityWrapper Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        /// <summary>
        /// Null when there is no owner; every loop below treats null as no colliders.
        /// </summary>
        public Collider[] OwnerColliders { get { return _owner != null? _owner.Colliders:null; } }

        void Awake()
        {
            _cacheTransform = transform;
            _localPos = _cacheTransform.localPosition;
            _localQuaterion = _cacheTransform.localRotation;
        }

        public void OnEnter(CtiEntityWrapper linkEntity)
        {
            // The pose is reset before the link check, so entering again with the same entity
            // still resets it.
            _cacheTransform.localPosition = _localPos;
            _cacheTransform.localRotation = _localQuaterion;

            if (_linkEntity == linkEntity)
                return;
            // A different entity is linked, so it is released first, which may holster the weapon.
            if (_linkEntity != null && _linkEntity != linkEntity)
                OnExit();

            // Stops unless the entity exists (Unity object truthiness) and its activity is a
            // CtiAbstractActivity.
            if (!(linkEntity && linkEntity.master.entityActivity is CtiAbstractActivity curActivity))
                return;

            // While steering, the ability for this spot's type is stopped first; any result but
            // None aborts the entry.
            if (curActivity.IsSteer && curActivity.Ride_AbilityStopped((int)m_ActionType) != CtiAbstractActivity.ActionID.None)
                return;

            // Only a Stay result goes on to the weapon step below.
            if (curActivity.Ride_AbilityStarted(this) != CtiAbstractActivity.ActionID.Stay)
                return;

            if (m_ActionType == Action_Type.E_Vehicle_Steer
                && Owner.master.WeaponModule != null)
                Owner.master.WeaponModule.Deploy();
        }

        public void OnExit()
        {
            if (_linkEntity == null)
                return;
            if (!(_linkEntity.master.entityActivity is CtiAbstractActivity curActivity))
                return;

            // Any result but None means the ride ability didn't simply end, so the weapon is left
            // as it is.
            if (curActivity.Ride_AbilityStopped((int)m_ActionType) != CtiAbstractActivity.ActionID.None)
                return;

            if (m_ActionType == Action_Type.E_Vehicle_Steer
                && Owner.master.WeaponModule != null)
                Owner.master.WeaponModule.Holster();
        }

        /// <summary>
        /// Only enabled, non-trigger colliders are ignored, so trigger volumes still fire. The
        /// result is always Enter.
        /// </summary>
        public CtiAbstractActivity.ActionID ActorControllerEnter(ActorController character)
        {
            Collider[] cs = OwnerColliders;
            for(int i = 0; cs != null && i < cs.Length; ++i)
            {
                if(cs[i].enabled && !cs[i].isTrigger)
                {
                    character.IgnoreCollision(cs[i], true);
                }
            }
            return CtiAbstractActivity.ActionID.Enter;
        }

        /// <summary>
        /// Runs the same exit search as ActorControllerExit but moves nothing, so callers can test
        /// before committing. A non-linked entity gets None.
        /// </summary>
        public CtiAbstractActivity.ActionID CheckActorControllerExit(CtiEntityWrapper entity)
        {
            if (_linkEntity != entity)
                return CtiAbstractActivity.ActionID.None;

            CtiAbstractActivity.ActionID result = CtiAbstractActivity.ActionID.None;
            Matrix4x4 transformMtx = transform.localToWorldMatrix;
            ActorController character = (entity as ActorEntityWrapper).ActorCtr;
            // Example: with three points, points[0] is tried here and the loop tries points[1] and
            // then points[2], stopping at the first that passes.
            Vector3 pos = points == null || points.Length == 0 ? transform.position : transformMtx.MultiplyPoint3x4(points[0]);
            // A candidate passes when CollisionOverlapEX finds no overlap (0.85, 16) and
            // GetGroundDistance returns something other than float.MaxValue.
            if (!character.CollisionOverlapEX(pos, Quaternion.identity, 0.85f, 16)
                && character.GetGroundDistance(pos, Vector3.up) != float.MaxValue)
                result = CtiAbstractActivity.ActionID.Exit;

            for (int i = 1; result != CtiAbstractActivity.ActionID.Exit && points != null && i < points.Length; ++i)
            {
                pos = transformMtx.MultiplyPoint3x4(points[i]);
                if (!character.CollisionOverlapEX(pos, Quaternion.identity, 0.85f, 16)
                    && character.GetGroundDistance(pos, Vector3.up) != float.MaxValue)
                {
                    result = CtiAbstractActivity.ActionID.Exit;
                    break;
                }
            }
            return result;
        }

        public CtiAbstractActivity.ActionID ActorControllerExit(ActorEntityWrapper actor)
        {
            ActorController character = actor != null ? actor.ActorCtr : null;
            // When the owner is itself an actor, collisions are turned back on and Exit is
            // returned without moving the character.
            if (Owner is ActorEntityWrapper)
            {
                Collider[] cs = OwnerColliders;
                for(int i = 0; cs != null && i < cs.Length; ++i)
                {
                    if(cs[i].enabled && !cs[i].isTrigger)
                    {
                        character.IgnoreCollision(cs[i], false);
                    }
                }
                return CtiAbstractActivity.ActionID.Exit;
            }
            
            CtiAbstractActivity.ActionID result = CtiAbstractActivity.ActionID.None;
            Matrix4x4 transformMtx = transform.localToWorldMatrix;
            Vector3 pos = points == null || points.Length == 0 ? transform.position : transformMtx.MultiplyPoint3x4(points[0]);
            if (!character.CollisionOverlapEX(pos, Quaternion.identity, 0.85f, 16)
                && character.GetGroundDistance(pos, Vector3.up) != float.MaxValue)
            {
                // The character is moved only to a candidate that passed.
                character.SetPosition(pos);
                result = CtiAbstractActivity.ActionID.Exit;
            }

            for (int i = 1; result != CtiAbstractActivity.ActionID.Exit && points != null && i < points.Length; ++i)
            {
                pos = transformMtx.MultiplyPoint3x4(points[i]);
                if (!character.CollisionOverlapEX(pos, Quaternion.identity, 0.85f, 16)
                    && character.GetGroundDistance(pos, Vector3.up) != float.MaxValue)
                {
                    character.SetPosition(pos);
                    result = CtiAbstractActivity.ActionID.Exit;
                    break;
                }
            }

            // Collisions come back only on success; with None they stay ignored, so the character
            // doesn't get pushed by the owner's colliders it is still inside.
            if (result == CtiAbstractActivity.ActionID.Exit)
            {
                Collider[] cs = OwnerColliders;
                for(int i = 0; cs != null && i < cs.Length; ++i)
                {
                    if(cs[i].enabled && !cs[i].isTrigger)
                    {
                        character.IgnoreCollision(cs[i], false);
                    }
                }
            }
            return result;
        }
    }
}
