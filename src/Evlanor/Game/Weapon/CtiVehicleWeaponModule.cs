using UnityEngine;

using Evlanor.Network;
using Evlanor.cache.proxy_model;
using Evlanor.Game.Player;
using Evlanor.Game.LBS;
using Evlanor.Game.Common;
using Evlanor.Game.Entity.Benefit;
using Evlanor.Gameplay.Utilities;
using Evlanor.Util;


namespace Evlanor.Game.Weapon
{
    public class CtiVehicleWeaponModule : Evlanor.Game.Entity.CtiAbstractWeaponSystem
    {
        public CtiVehicleWeaponModule(Evlanor.Game.Entity.IEntity owner) : base(owner) { }

        public override void Refresh() {}

        protected override void OnInitialize()
        {
            Singleton<ProxyModelManager>.instance.evlanorProxyModelHandler().eventHandlers[22127].BubbleEventHandler += OnShootNotify;
            Singleton<ProxyModelManager>.instance.evlanorProxyModelHandler().eventHandlers[22128].BubbleEventHandler += OnCurrentWeaponChanged;
        }

        public override void Release()
        {
            Singleton<ProxyModelManager>.instance.evlanorProxyModelHandler().eventHandlers[22127].BubbleEventHandler -= OnShootNotify;
            Singleton<ProxyModelManager>.instance.evlanorProxyModelHandler().eventHandlers[22128].BubbleEventHandler -= OnCurrentWeaponChanged; 
        }

        void OnCurrentWeaponChanged(ProxyModelUpdateEvent e)
        {
            if (e.curs[0] != ownerUid)
            {
                return;
            }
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
            Singleton<Evlanor.Gameplay.Utilities.EventManager>.instance.BroadCast<int>(EventID.Titan_Weapon_Update, master.entityUid);
        }

        
        void OnShootNotify(Evlanor.Network.ProxyModelUpdateEvent e)
        {
            int titanId = e.curs[0];

            if (titanId == master.entityUid)
            {
                int playerId = Singleton<CtiPlayerManager>.instance.HostPlayerID;
                
                FightScenePM proxyModel = Singleton<ProxyModelManager>.instance.evlanorProxyModelHandler().FightScenePM();

                RemoteFightPlayerPM remoteFightPlayerPM = null;

                if (proxyModel.remotePlayers.TryGetValue(playerId, out remoteFightPlayerPM) && remoteFightPlayerPM.spawnTitan.uid != titanId)
                {
                    CtiBaseCombatWeapon w = null;
                    if (GetWeapon(e.curs[1], out w))
                    {
                        Quaternion q = CtiUtility.c_quat_compressor.FromI32ToQuaternion((int)e.Value);
                        var forward = q * Vector3.forward;
                        w.ShootRemote(forward);
                    }
                }
            }
        }
    }
}
