/*
 * Moves a sphere collider on an entity every frame to fit the entity's posture. Attach must run
 * before the first Update: it stores the entity and collider type and picks up the sphere and box
 * colliders that Update reads, since Update dereferences the entity with no null check.
 */
using UnityEngine;
using Chiji.Game;


namespace Chiji.Game.Entity
{
    public class CtiCollider : MonoBehaviour
    {
        public enum ECollderLayer { OUTER = 21, INNER = 26 } // layers of the outer lock sphere and of the inner body collider
        private IEntity entity;

        private SphereCollider sphere;
        private BoxCollider box;

        /// <summary>
        /// Chosen by the caller in Attach; only the outer lock type gets repositioned each frame.
        /// </summary>
        EEntityColliderType colliderType;

        /// <summary>
        /// Scale factor for the lock sphere radius; at 1.0 the radius ends up 2.0.
        /// </summary>
        float defaultSize = 1.0f;

        public IEntity Entity
        {
            get { return entity; }
        }

        public BoxCollider Box
        {
            get { return box; }
        }

        public SphereCollider Sphere
        {
            get { return sphere; }
        }

        /// <summary>
        /// Both colliders come from this same GameObject and stay null when absent, in which case
        /// the repositioning below is skipped.
        /// </summary>
        public void Attach(IEntity entity, EEntityColliderType colliderType)
        {
            this.entity = entity;
            this.colliderType = colliderType;
            sphere = GetComponent<SphereCollider>();
            box = GetComponent<BoxCollider>();
        }

        void Update()
        {
            UpdateForecast();
        }

        void UpdateForecast()
        {
            if (entity.entityHandler == null)
            {
                return;
            }

            // Posture checks run in a fixed order: dying, then swimming, grovel, crouch, stand.
            // The first match wins, and if none holds the sphere keeps its last position.
            if (colliderType == EEntityColliderType.OuterLockCollider && sphere != null)
            {
                if (entity.entityHandler.IsDying)
                {
                    transform.localPosition = new Vector3 (0f, 0.55f, 0f);
                }
                else if (entity.entityHandler.IsSwiming)
                {
                    transform.localPosition = new Vector3(0f, 1.4f, 0f);
                }
                else if (entity.entityHandler.IsGrovel)
                {
                    transform.localPosition = new Vector3(0f, 0.25f, 0f);
                }
                else if (entity.entityHandler.IsCrouch)
                {
                    transform.localPosition = new Vector3(0f, 0.8f, 0f);
                }
                else if (entity.entityHandler.IsStand)
                {
                    transform.localPosition = new Vector3(0f, 1.4f, 0f);
                }
                // Runs every frame whether or not a posture matched, so any radius set elsewhere
                // is overwritten.
                sphere.radius = 2.0f * defaultSize;
            }

        }
    }
}
