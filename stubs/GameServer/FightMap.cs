// Stand-in for the game's servers: the fight map's parts of the fight server. The doors of the map (their keys in
// ServerTables' fight.doors, as the scene's PhysxDynamicWrapper.miUid), toggled on TOGGLE_DOOR as the client's own
// local server (CtiDedicateServer) toggles them, for everyone (FightScenePM.doors); the vehicles of VehicleInfoList at
// the map's vehicle spawn points (ServerTables' fight.vehicleSpawns; FightScenePM.vehicles); the safe zone's steps
// from FightConfig.safeZone (safeZoneStep, safeZoneShrinkStart), its poison damage outside the shrinking circle, and an
// air drop (FightConfig.airDropPackageRid with ServerTables' fight.airDropItems) at each step.
using System;
using System.Collections.Generic;
using System.Linq;
using Chiji.Util;
using io.dranonix.chiji.fbs;
using io.dranonix.chiji_protocol;
using Io.Dranonix.ChijiProtocol.Pb;
using PMI = Chiji.cache.proxy_model.ProxyModelIndex;

namespace Chiji.GameServer
{
    public partial class Fight
    {
        public readonly SortedDictionary<int, int> doors = new SortedDictionary<int, int>();    // uid -> DoorStatus
        public int zoneStep;            // 1-based step of FightConfig.safeZone; 0 before the fight starts
        public DateTime zoneStepAt;     // when the step's wait began
        public bool zoneShrinking;
        public float safeX, safeZ;      // the step's safe circle centre (its radius: SafeZone.radius)
        public float poisonX, poisonZ;  // the step's poison circle centre (its radius: SafeZone.poisonRadius)
        public DateTime nextPoisonAt;
        public readonly SortedDictionary<int, FightVehicle> vehicles = new SortedDictionary<int, FightVehicle>();
    }

    public partial class FightVehicle
    {
        public int uid;
        public int rid;
        public int hp;
        public int gas;
        public float x, y, z;
        public int dir;             // compressed_quaternion
    }

    public partial class FightServer
    {
        /// <summary>A new fight's map: its doors closed, its vehicles spawned.</summary>
        void LayOutFightMap(Fight f)
        {
            foreach (int uid in m_tables.fight.doors) f.doors[uid] = (int)DoorStatus.CLOSE;
            SpawnVehicles(f);
        }

        /// <summary>The map's parts of the fight scene's full data: doors, vehicles, the safe zone's step.</summary>
        PmFields FightMapScene(Fight f, PmFields scene)
        {
            scene.Map(PMI.FightScenePM_doors, f.doors);
            scene.Elements(PMI.FightScenePM_vehicles, f.vehicles.Values.Select(VehicleFields));
            if (f.zoneStep > 0)
            {
                scene.Msg(PMI.FightScenePM_safeZoneStep, ZoneStep(f)).Bool(PMI.FightScenePM_safeZoneShrinkStart, f.zoneShrinking);
            }
            return scene;
        }

        /// <summary>The commands of the map's parts.</summary>
        void FightMapCmd(Fight f, FightPlayer fp, CMDData c)
        {
            if (c.CmdType == CMDType.TOGGLE_DOOR)
            {
                ToggleDoor(f, CMD_TOGGLE_DOOR_Data.GetRootAsCMD_TOGGLE_DOOR_Data(Sub(c)));
            }
            else if (c.CmdType == CMDType.USE_VEHICLE)
            {
                UseVehicle(f, fp, CMD_USE_VEHICLE.GetRootAsCMD_USE_VEHICLE(Sub(c)));
            }
            else if (c.CmdType == CMDType.VEHICLE_HIT)
            {
                HitVehicle(f, fp, CMD_VEHICLE_HIT_Data.GetRootAsCMD_VEHICLE_HIT_Data(Sub(c)));
            }
        }

        /// <summary>TOGGLE_DOOR: a closed door opens the asked way, an open one closes (CtiDedicateServer's rule).</summary>
        void ToggleDoor(Fight f, CMD_TOGGLE_DOOR_Data d)
        {
            int status;
            f.doors[d.Uid] = f.doors.TryGetValue(d.Uid, out status) && (sbyte)status != 0 ? 0 : (int)d.ToggleStatus;
            ToAll(f, o => new PmUpdate(PMI.FightScenePM).MapSet(PMI.FightScenePM_doors, d.Uid, f.doors[d.Uid]));
            Log.Info("fight " + f.uid + ": door " + d.Uid + " " + (DoorStatus)f.doors[d.Uid]);
        }

        #region vehicles

        /// <summary>The fight's vehicles: one at each of the map's vehicle spawn points, the rows of VehicleInfoList
        /// in turn, full of fuel and hp.</summary>
        void SpawnVehicles(Fight f)
        {
            List<VehicleInfo> rows = m_data.vehicles.Values.OrderBy(v => v.Rid).ToList();
            for (int i = 0; i < m_tables.fight.vehicleSpawns.Count && rows.Count > 0; ++i)
            {
                VehicleInfo info = rows[i % rows.Count];
                float[] at = m_tables.fight.vehicleSpawns[i];
                FightVehicle v = new FightVehicle { uid = f.nextItemUid++, rid = info.Rid, hp = info.Hp, gas = info.Gasoline, x = at[0], z = at[1] };
                v.dir = new compressed_quaternion().QuaternionToI32(UnityEngine.Quaternion.identity);
                SeatVehicle(v);
                f.vehicles.Add(v.uid, v);
            }
        }

        PmFields VehicleFields(FightVehicle v)
        {
            return VehicleSeatFields(v, new PmFields()
                .Int(PMI.FightScenePM_vehicles_uid, v.uid)
                .Int(PMI.FightScenePM_vehicles_rid, v.rid)
                .Int(PMI.FightScenePM_vehicles_hp, v.hp)
                .Int(PMI.FightScenePM_vehicles_gasAmount, v.gas)
                .Bytes(PMI.FightScenePM_vehicles_pos, Vec3Blob(v.x, v.y, v.z))
                .Int(PMI.FightScenePM_vehicles_dir, v.dir));
        }

        #endregion

        #region safe zone

        SafeZone? ZoneConf(int step)
        {
            FightConfig fc = m_data.fightConfig;
            return fc.ByteBuffer != null && step >= 1 && step <= fc.SafeZoneLength ? fc.SafeZone(step - 1) : (SafeZone?)null;
        }

        SafeZoneStepDTO ZoneStep(Fight f)
        {
            float elapsed = (float)(DateTime.UtcNow - f.zoneStepAt).TotalSeconds;
            float wait = ZoneConf(f.zoneStep).Value.IntervalTime;
            return new SafeZoneStepDTO
            {
                SafeZoneStep = f.zoneStep,
                SafeZoneCenterX = f.safeX,
                SafeZoneCenterY = f.safeZ,
                PoisonZoneCenterX = f.poisonX,
                PoisonZoneCenterY = f.poisonZ,
                WaitElapsedTime = Math.Min(elapsed, wait),
                TickTime = Math.Max(0, elapsed - wait),
            };
        }

        /// <summary>A step of the zone: its poison circle is the last step's safe circle (the first one around the
        /// parachuting area's centre), its safe circle a random one inside it; an air drop falls with it.</summary>
        void StartZoneStep(Fight f, int step)
        {
            SafeZone conf = ZoneConf(step).Value;
            if (step == 1)
            {
                ParachuteConf a = m_data.fightConfig.ParachutingArgs.Value;
                f.safeX = a.CParachutingAreaLeft + a.CParachutingAreaWidth / 2;
                f.safeZ = a.CParachutingAreaTop + a.CParachutingAreaHeight / 2;
            }
            f.poisonX = f.safeX;
            f.poisonZ = f.safeZ;
            double angle = m_random.NextDouble() * 2 * Math.PI;
            double dist = m_random.NextDouble() * Math.Max(0, conf.PoisonRadius - conf.Radius);
            f.safeX = f.poisonX + (float)(Math.Cos(angle) * dist);
            f.safeZ = f.poisonZ + (float)(Math.Sin(angle) * dist);
            f.zoneStep = step;
            f.zoneStepAt = DateTime.UtcNow;
            f.zoneShrinking = false;
            SafeZoneStepDTO dto = ZoneStep(f);
            ToAll(f, o => new PmUpdate(PMI.FightScenePM)
                .Msg(PMI.FightScenePM_safeZoneStep, dto)
                .Bool(PMI.FightScenePM_safeZoneShrinkStart, false));
            Log.Info("fight " + f.uid + ": zone step " + step + ", safe " + (int)f.safeX + "," + (int)f.safeZ + " r " + conf.Radius
                + ", poison " + (int)f.poisonX + "," + (int)f.poisonZ + " r " + conf.PoisonRadius);
            AirDrop(f);
        }

        /// <summary>The poison circle now: the step's poison circle, shrinking to its safe circle once the wait is over.</summary>
        void PoisonCircle(Fight f, out float x, out float z, out float r)
        {
            SafeZone conf = ZoneConf(f.zoneStep).Value;
            float elapsed = (float)(DateTime.UtcNow - f.zoneStepAt).TotalSeconds - conf.IntervalTime;
            float shrink = conf.PoisonSpeed > 0 ? (conf.PoisonRadius - conf.Radius) / conf.PoisonSpeed : 0f;
            float k = elapsed <= 0 ? 0f : shrink <= 0 ? 1f : Math.Min(1f, elapsed / shrink);
            x = f.poisonX + (f.safeX - f.poisonX) * k;
            z = f.poisonZ + (f.safeZ - f.poisonZ) * k;
            r = conf.PoisonRadius + (conf.Radius - conf.PoisonRadius) * k;
        }

        /// <summary>Each tick of a started fight (a Titan fight has no zone): the zone waits, shrinks, goes to its next
        /// step; once a second the players out of the plane and outside the poison circle lose hp.</summary>
        void UpdateFightMap(Fight f)
        {
            if (IsTitan(f) || ZoneConf(1) == null)
            {
                return;
            }
            if (f.zoneStep == 0)
            {
                StartZoneStep(f, 1);
            }
            SafeZone conf = ZoneConf(f.zoneStep).Value;
            float elapsed = (float)(DateTime.UtcNow - f.zoneStepAt).TotalSeconds;
            float shrink = conf.PoisonSpeed > 0 ? (conf.PoisonRadius - conf.Radius) / conf.PoisonSpeed : 0f;
            if (!f.zoneShrinking && elapsed >= conf.IntervalTime)
            {
                f.zoneShrinking = true;
                ToAll(f, o => new PmUpdate(PMI.FightScenePM).Bool(PMI.FightScenePM_safeZoneShrinkStart, true));
                Log.Info("fight " + f.uid + ": zone step " + f.zoneStep + " shrinks");
            }
            else if (f.zoneShrinking && elapsed >= conf.IntervalTime + shrink && ZoneConf(f.zoneStep + 1) != null)
            {
                StartZoneStep(f, f.zoneStep + 1);
            }
            if (DateTime.UtcNow < f.nextPoisonAt)
            {
                return;
            }
            f.nextPoisonAt = DateTime.UtcNow.AddSeconds(1);
            float cx, cz, r;
            PoisonCircle(f, out cx, out cz, out r);
            foreach (FightPlayer fp in f.players.Where(p => p.spawned && !p.dead && !p.left).ToList())
            {
                float dx = fp.x - cx, dz = fp.z - cz;
                if (dx * dx + dz * dz > r * r)
                {
                    Hit(f, fp, fp.uid, 0, m_tables.fight.poisonDamage, false, KillByType.PoisonZone);
                }
            }
        }

        #endregion

        /// <summary>An air drop: the crate (FightConfig.airDropPackageRid) with ServerTables' items, on the map's
        /// recommended spot nearest the safe circle's centre, falling for FightConfig.airDropNotifyTime.</summary>
        void AirDrop(Fight f)
        {
            FightConfig fc = m_data.fightConfig;
            RecommendSpot? spot = m_data.recommendSpots.OrderBy(s => (s.X - f.safeX) * (s.X - f.safeX) + (s.Y - f.safeZ) * (s.Y - f.safeZ))
                .Cast<RecommendSpot?>().FirstOrDefault();
            if (fc.AirDropPackageRid == 0 || spot == null || m_tables.fight.airDropItems.Count == 0)
            {
                return;
            }
            Parcel p = new Parcel { uid = f.nextItemUid++, rid = fc.AirDropPackageRid, x = spot.Value.X, z = spot.Value.Y - m_tables.fight.itemSpread / 2 };
            foreach (Goods g in m_tables.fight.airDropItems)
            {
                Firearms gun;
                SceneItem it = new SceneItem { uid = f.nextItemUid++, rid = g.rid, count = g.count };
                if (m_data.firearms.TryGetValue(g.rid, out gun)) it.ammo = gun.AmmoPerMag;
                p.items.Add(it.uid, it);
            }
            f.parcels.Add(p.uid, p);
            AirDropEventDTO drop = new AirDropEventDTO { ParcelUId = p.uid, X = p.x, Y = p.y, Z = p.z, DropTime = fc.AirDropNotifyTime };
            ToAll(f, o => new PmUpdate(PMI.FightScenePM)
                .Add(PMI.FightScenePM_spawnParcels, ParcelFields(p), p.uid)
                .Msg(PMI.FightScenePM_airDropEvent, drop));
            Log.Info("fight " + f.uid + ": air drop " + p.uid + " at " + (int)p.x + "," + (int)p.z + ", " + p.items.Count + " items");
        }
    }
}
