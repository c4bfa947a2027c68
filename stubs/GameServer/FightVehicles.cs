// Stand-in for the game's servers: the fight server's vehicles (FightScenePM.vehicles). USE_VEHICLE puts a player in
// the driver's seat (ActionPoint E_Vehicle_Steer, key 0) or the first free seat (keys 1..), moves it to the next
// free seat or lets it out (FightVehiclePM.passengers[seat].ownerUId, driverUId); the driver's client moves the
// vehicle (recentOwnerUId) and sends its state in its snapshots (z_ClientSyncSnapshot.vehicleData), which go to
// everyone in the fight's snapshots, as a summoned Titan's state from its master's client does; driving uses
// gasoline (ServerTables' fight.vehicleGasPerKm), a VEHICLE_HIT takes hp (fight.vehicleHitDamage for each m/s of the
// impact).
using System;
using System.Collections.Generic;
using System.Linq;
using Chiji.Network;
using Chiji.Util;
using io.dranonix.chiji_protocol;
using PMI = Chiji.cache.proxy_model.ProxyModelIndex;

namespace Chiji.GameServer
{
    public partial class FightVehicle
    {
        public readonly SortedDictionary<int, int> seats = new SortedDictionary<int, int>();   // seat key -> player uid
        public int recentOwner;
        public float gasUsed;
        public z_ServerSnapShot snapshot;
    }

    public partial class FightServer
    {
        /// <summary>The vehicle's seats, all free: the driver's (0) and ServerTables' count of the others.</summary>
        void SeatVehicle(FightVehicle v)
        {
            int seats;
            m_tables.fight.vehicleSeats.TryGetValue(v.rid, out seats);
            for (int i = 0; i <= seats; ++i) v.seats[i] = 0;
        }

        /// <summary>The vehicle's seats and drivers in its FightVehiclePM fields.</summary>
        PmFields VehicleSeatFields(FightVehicle v, PmFields fields)
        {
            return fields
                .Int(PMI.FightScenePM_vehicles_driverUId, v.seats[0])
                .Int(PMI.FightScenePM_vehicles_recentOwnerUId, v.recentOwner)
                .Elements(PMI.FightScenePM_vehicles_passengers, v.seats.Select(s => new PmFields()
                    .Int(PMI.FightScenePM_vehicles_passengers_uid, s.Key)
                    .Int(PMI.FightScenePM_vehicles_passengers_ownerUId, s.Value)));
        }

        /// <summary>USE_VEHICLE: Drive takes the free driver's seat, Sit the first free other seat, ChangeSeat the
        /// next free seat after the player's own, Leave frees it.</summary>
        void UseVehicle(Fight f, FightPlayer fp, CMD_USE_VEHICLE d)
        {
            FightVehicle v;
            if (!f.vehicles.TryGetValue(d.Uid, out v) || v.hp <= 0)
            {
                return;
            }
            int own = v.seats.Where(s => s.Value == fp.uid).Select(s => s.Key).DefaultIfEmpty(-1).First();
            List<int> free = v.seats.Where(s => s.Value == 0).Select(s => s.Key).ToList();
            int to = -1;
            switch ((VehicleUseType)d.UseType)
            {
                case VehicleUseType.Drive:
                    to = own < 0 && v.seats[0] == 0 ? 0 : -1;
                    break;
                case VehicleUseType.Sit:
                    to = own < 0 ? free.Where(s => s > 0).DefaultIfEmpty(-1).First() : -1;
                    break;
                case VehicleUseType.ChangeSeat:
                    to = own < 0 ? -1 : free.Where(s => s > own).Concat(free).DefaultIfEmpty(-1).First();
                    break;
                case VehicleUseType.Leave:
                    break;
                default:
                    return;
            }
            if (to < 0 && (VehicleUseType)d.UseType != VehicleUseType.Leave || own < 0 && to < 0)
            {
                return;
            }
            PmUpdate u = new PmUpdate(PMI.FightScenePM);
            if (to >= 0)
            {
                v.seats[to] = fp.uid;
                u.Int(PMI.FightScenePM_vehicles_passengers_ownerUId, fp.uid, v.uid, to);
            }
            if (own >= 0)
            {
                v.seats[own] = 0;
                u.Int(PMI.FightScenePM_vehicles_passengers_ownerUId, 0, v.uid, own);
            }
            if (to == 0)
            {
                v.recentOwner = fp.uid;
                u.Int(PMI.FightScenePM_vehicles_recentOwnerUId, fp.uid, v.uid);
            }
            u.Int(PMI.FightScenePM_vehicles_driverUId, v.seats[0], v.uid);
            ToAll(f, o => u);
            Log.Info("fight " + f.uid + ": " + fp.uid + " " + (VehicleUseType)d.UseType + " vehicle " + v.uid + ", seat " + own + " -> " + to);
        }

        /// <summary>The vehicles the player's client drives (its snapshot's vehicle data): their state kept for the
        /// fight's snapshots, their place, and the gasoline the distance took.</summary>
        void DriveVehicles(Fight f, FightPlayer fp, z_ClientSyncSnapshot own)
        {
            for (int i = 0; own.vehicleData != null && i < own.vehicleData.Length; ++i)
            {
                z_VehicleData d = own.vehicleData[i];
                z_ServerSnapShot snapshot = new z_ServerSnapShot { Uid = d.uid, pos = d.pos, quat = d.quat, velocity = d.velocity, param0 = d.param0, param1 = d.param1 };
                UnityEngine.Vector3 at = new compressed_64bit_postion().FromI64ToVector(d.pos);
                Titan t = fp.titan;
                if (t != null && t.active && t.uid == d.uid)
                {
                    t.snapshot = snapshot;
                    t.x = at.x;
                    t.y = at.y;
                    t.z = at.z;
                    t.quat = d.quat;
                    continue;
                }
                FightVehicle v;
                if (!f.vehicles.TryGetValue(d.uid, out v) || v.recentOwner != fp.uid)
                {
                    continue;
                }
                v.snapshot = snapshot;
                float dx = at.x - v.x, dz = at.z - v.z;
                v.x = at.x;
                v.y = at.y;
                v.z = at.z;
                v.dir = d.quat;
                if (v.seats[0] == 0 || v.gas <= 0)
                {
                    continue;
                }
                v.gasUsed += (float)Math.Sqrt(dx * dx + dz * dz) / 1000f * m_tables.fight.vehicleGasPerKm;
                if (v.gasUsed >= 1f)
                {
                    v.gas = Math.Max(0, v.gas - (int)v.gasUsed);
                    v.gasUsed -= (int)v.gasUsed;
                    ToAll(f, o => new PmUpdate(PMI.FightScenePM).Int(PMI.FightScenePM_vehicles_gasAmount, v.gas, v.uid));
                }
            }
        }

        IEnumerable<z_ServerSnapShot> VehicleSnapshots(Fight f)
        {
            return f.vehicles.Values.Where(v => v.snapshot != null).Select(v => v.snapshot)
                .Concat(f.players.Where(p => p.titan != null && p.titan.snapshot != null).Select(p => p.titan.snapshot));
        }

        /// <summary>VEHICLE_HIT: the driven vehicle loses hp for the impact's speed; at none it is destroyed.</summary>
        void HitVehicle(Fight f, FightPlayer fp, CMD_VEHICLE_HIT_Data d)
        {
            FightVehicle v = f.vehicles.Values.FirstOrDefault(x => x.seats.Count > 0 && x.seats[0] == fp.uid);
            if (v == null || v.hp <= 0)
            {
                return;
            }
            v.hp = Math.Max(0, v.hp - (int)(d.ImpactVel * m_tables.fight.vehicleHitDamage));
            PmUpdate u = new PmUpdate(PMI.FightScenePM).Int(PMI.FightScenePM_vehicles_hp, v.hp, v.uid);
            if (v.hp == 0) u.Int(PMI.FightScenePM_vehicles_vehicleState, (int)Chiji.Game.Player.EVehicleState.E_VEHICLE_ST_DSTROYED, v.uid);
            ToAll(f, o => u);
        }
    }
}
