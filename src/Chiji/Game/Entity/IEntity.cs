using UnityEngine;
using Chiji.Network;
using Chiji.Game.Player;

namespace Chiji.Game.Entity
{
    /// <summary>
    /// Anything of the battle that CtiEntityManager spawns, ticks and removes: players, vehicles, titans.
    /// </summary>
    public interface IEntity
    {
        int entityUid { get; set; }

        /// <summary>Binds the entity to its spawned object; Attach(null, null) releases it.</summary>
        void Attach(Transform trans, EntityAttachableData attachData);

        void PreDestory();

        bool isSleep { get; set; }

        void Tick(float deltaTime);

        void FrameTick(float deltaTime);

        bool ProcessEvent(CtiClientEvent e);

        Transform cachedTrans { get; }

        GameObject cachedObject { get; }

        CtiEntityHandler entityHandler { get; }

        IEntityActivity entityActivity { get; }

        IEntityDataSheet entityData { get; }

        IEntityTargeting entityTargeting { get; }

        IEntityAttachPoint entityAttachPoint { get; }

        CtiEntityWrapper playerController { get; }

        CtiAbstractWeaponSystem WeaponModule { get; }

        CtiCollider[] Colliders { get; }

        CtiPlayerHandle Owner { get; set; }

        Vector3 PunchAngle { get; set; }

        bool isReduceRecoil { get; set; }

        SyncEntityState syncState { get; set; }
    }
}
