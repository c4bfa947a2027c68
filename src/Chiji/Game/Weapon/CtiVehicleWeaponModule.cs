/*
 * Drives a vehicle's weapons from two proxy-model update events: one switches the active weapon
 * and one replays a shot fired elsewhere. OnInitialize subscribes both handlers and Release
 * unsubscribes them, so the two calls must be paired. The switch handler works on the base class's
 * current weapon index.
 */
using UnityEngine;

using Chiji.Network;
using Chiji.cache.proxy_model;
using Chiji.Game.Player;
using Chiji.Gameplay.Utilities;
using Chiji.Util;


namespace Chiji.Game.Weapon
{
    public class CtiVehicleWeaponModule : Chiji.Game.Entity.CtiAbstractWeaponSystem
    {
        public CtiVehicleWeaponModule(Chiji.Game.Entity.IEntity owner) : base(owner) { }

        public override void Refresh() {}

        protected override void OnInitialize()
        {
            Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22127].BubbleEventHandler += OnShootNotify;
            Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22128].BubbleEventHandler += OnCurrentWeaponChanged;
        }

        public override void Release()
        {
            Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22127].BubbleEventHandler -= OnShootNotify;
            Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22128].BubbleEventHandler -= OnCurrentWeaponChanged; 
        }

        void OnCurrentWeaponChanged(ProxyModelUpdateEvent e)
        {
            // Events whose first cursor is not the owner's uid are meant for another vehicle and
            // are ignored.
            if (e.curs[0] != ownerUid)
            {
                return;
            }
            // The old index is read before ChangeWeapon replaces it, so that Holster acts on the
            // previous weapon and Deploy on the new one.
            int lastIndex = this.m_currentWeaponIndex;
            if (ChangeWeapon((int)e.Value))
            {
                Holster(lastIndex);
                Deploy();

                OnActiveWeaponChangedNotf();
            }
        }

        void OnActiveWeaponChangedNotf()
        {
            // Listeners receive the master entity's uid, not the weapon index.
            Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.BroadCast<int>(EventID.Titan_Weapon_Update, master.entityUid);
        }

        
        void OnShootNotify(Chiji.Network.ProxyModelUpdateEvent e)
        {
            int titanId = e.curs[0];

            if (titanId == master.entityUid)
            {
                int playerId = Singleton<CtiPlayerManager>.instance.HostPlayerID;
                
                FightScenePM proxyModel = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();

                RemoteFightPlayerPM remoteFightPlayerPM = null;

                // The shot is replayed only if the host player's entry is found and its spawned
                // titan is not this one.
                if (proxyModel.remotePlayers.TryGetValue(playerId, out remoteFightPlayerPM) && remoteFightPlayerPM.spawnTitan.uid != titanId)
                {
                    CtiBaseCombatWeapon w = null;
                    // The second cursor selects the weapon that fired.
                    if (GetWeapon(e.curs[1], out w))
                    {
                        // The event value packs a rotation into an int; rotating the forward axis
                        // by it gives the shot direction.
                        Quaternion q = CtiUtility.c_quat_compressor.FromI32ToQuaternion((int)e.Value);
                        var forward = q * Vector3.forward;
                        w.ShootRemote(forward);
                    }
                }
            }
        }
    }
}
