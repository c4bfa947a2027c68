// Stand-in for the game's servers: the things in a fight, as the client's own local server (CtiDedicateServer) keeps
// them in the fight PMs: items laid on the ground (FightScenePM.spawnItems), parcels (spawnParcels: a dead player's
// box, FightConfig.playerDeadDropPackageRid), the weapon, equipment and grenade slots of each player
// (remotePlayers.weaponSlot / equipmentSlot), the backpack (FightPlayerPM.backpack), and thrown grenades
// (throwGrenades) that explode after their static LifeTime where the thrower last reported them.
using System;
using System.Collections.Generic;
using System.Linq;
using Google.FlatBuffers;
using io.dranonix.chiji.fbs;
using io.dranonix.chiji_protocol;
using PMI = Chiji.cache.proxy_model.ProxyModelIndex;
using GrenadeRow = io.dranonix.chiji.fbs.Grenade;

namespace Chiji.GameServer
{
    /// <summary>
    /// Keeps a fight's ground items, dead players' parcels, weapon and equipment slots, backpacks
    /// and thrown grenades, and handles pick, drop, reload, weapon change, grenade equip, throw and
    /// sync commands by changing that state and sending PmUpdate deltas to every player or to one
    /// player's FightPlayerPM. Items, parcels and refilled grenade slots take uids from the fight's
    /// shared nextItemUid counter. Taking a firearm or equipment drops what its slot held onto the
    /// ground; other goods go to the backpack, limited by weight against the equipped backpack's
    /// SpaceAdd. UpdateGrenades removes expired grenades, reports their explosion point and applies
    /// distance-scaled damage through Hit.
    /// </summary>
    public class SceneItem
    {
        public int uid;
        public int rid;
        public int count;
        public int ammo;            // a firearm's loaded rounds
        public float x, y, z;
    }

    public class Parcel
    {
        public int uid;
        public int rid;
        public float x, y, z;
        public readonly SortedDictionary<int, SceneItem> items = new SortedDictionary<int, SceneItem>();
    }

    public class WeaponSlot
    {
        public int uid;
        public int rid = -1;        // -1: empty (as the client's local server keeps it)
        public int ammo;
    }

    public class ThrownGrenade
    {
        public int uid;
        public int rid;
        public int owner;
        public float x, y, z;
        public DateTime explodeAt;
    }

    public partial class FightServer
    {
        // the item kind of a static-data rid: rid / 1000 is its io.dranonix.chiji_protocol.ItemType
        static ItemType KindOf(int rid)
        {
            return (ItemType)(rid / 1000);
        }

        #region laying out

        /// <summary>
        /// The items of a new fight: around each of the map's recommended spots (RecommendSpot x, y on the ground),
        /// one of every firearm (loaded, with a box of its bullets), every equipment, supply and grenade.
        /// </summary>
        void LayOutItems(Fight f)
        {
            List<int> rids = new List<int>();
            rids.AddRange(m_data.firearms.Keys.OrderBy(r => r));
            rids.AddRange(m_data.equipments.Keys.OrderBy(r => r));
            rids.AddRange(m_data.supplies.Values.Where(s => s.UseType == 0).Select(s => s.Rid).OrderBy(r => r));
            rids.AddRange(m_data.grenades.Keys.OrderBy(r => r));
            float spread = m_tables.fight.itemSpread;
            foreach (RecommendSpot spot in m_data.recommendSpots)
            {
                for (int i = 0; i < rids.Count; ++i)
                {
                    double a = 2 * Math.PI * i / rids.Count;
                    float x = spot.X + (float)Math.Cos(a) * spread;
                    float z = spot.Y + (float)Math.Sin(a) * spread;
                    int rid = rids[i];
                    Firearms gun;
                    if (m_data.firearms.TryGetValue(rid, out gun))
                    {
                        NewItem(f, rid, 1, x, 0f, z).ammo = gun.AmmoPerMag;
                        int bullet = BulletOf(gun);
                        Bullet box;
                        if (bullet != 0 && m_data.bullets.TryGetValue(bullet, out box))
                        {
                            NewItem(f, bullet, Math.Max(1, box.BoxCount), x + 1f, 0f, z);
                        }
                    }
                    else
                    {
                        NewItem(f, rid, 1, x, 0f, z);
                    }
                }
            }
        }

        SceneItem NewItem(Fight f, int rid, int count, float x, float y, float z)
        {
            SceneItem it = new SceneItem { uid = f.nextItemUid++, rid = rid, count = count, x = x, y = y, z = z };
            f.items.Add(it.uid, it);
            return it;
        }

        int BulletOf(Firearms gun)
        {
            foreach (Bullet b in m_data.bullets.Values)
            {
                if (b.BulletType == gun.BulletType) return b.Rid;
            }
            return 0;
        }

        float WeightOf(int rid)
        {
            Bullet b; Supply s; GrenadeRow g; Firearms w;
            if (m_data.bullets.TryGetValue(rid, out b)) return b.Weight;
            if (m_data.supplies.TryGetValue(rid, out s)) return s.Weight;
            if (m_data.grenades.TryGetValue(rid, out g)) return g.Weight;
            if (m_data.firearms.TryGetValue(rid, out w)) return w.Weight;
            return 0f;
        }

        PmFields ItemFields(SceneItem it)
        {
            return new PmFields()
                .Int(PMI.FightScenePM_spawnItems_uid, it.uid)
                .Int(PMI.FightScenePM_spawnItems_rid, it.rid)
                .Int(PMI.FightScenePM_spawnItems_count, it.count)
                .Bytes(PMI.FightScenePM_spawnItems_pos, Vec3Blob(it.x, it.y, it.z));
        }

        static PmFields ParcelItemFields(SceneItem it)
        {
            return new PmFields()
                .Int(PMI.FightScenePM_spawnParcels_items_uid, it.uid)
                .Int(PMI.FightScenePM_spawnParcels_items_rid, it.rid)
                .Int(PMI.FightScenePM_spawnParcels_items_count, it.count);
        }

        PmFields ParcelFields(Parcel p)
        {
            return new PmFields()
                .Int(PMI.FightScenePM_spawnParcels_uid, p.uid)
                .Int(PMI.FightScenePM_spawnParcels_rid, p.rid)
                .Bytes(PMI.FightScenePM_spawnParcels_pos, Vec3Blob(p.x, p.y, p.z))
                .Elements(PMI.FightScenePM_spawnParcels_items, p.items.Values.Select(ParcelItemFields));
        }

        static PmFields WeaponFields(int slot, WeaponSlot w)
        {
            return new PmFields()
                .Int(PMI.FightScenePM_remotePlayers_weaponSlot_slotType, slot)
                .Int(PMI.FightScenePM_remotePlayers_weaponSlot_uid, w.uid)
                .Int(PMI.FightScenePM_remotePlayers_weaponSlot_rid, w.rid)
                .Int(PMI.FightScenePM_remotePlayers_weaponSlot_rest_ammo, w.ammo);
        }

        static PmFields EquipmentFields(int slot, int rid)
        {
            return new PmFields()
                .Int(PMI.FightScenePM_remotePlayers_equipmentSlot_slotType, slot)
                .Int(PMI.FightScenePM_remotePlayers_equipmentSlot_rid, rid);
        }

        static PmFields BackpackItemFields(SceneItem it)
        {
            return new PmFields()
                .Int(PMI.FightPlayerPM_backpack_items_uid, it.uid)
                .Int(PMI.FightPlayerPM_backpack_items_rid, it.rid)
                .Int(PMI.FightPlayerPM_backpack_items_count, it.count);
        }

        float Load(FightPlayer fp)
        {
            return fp.backpack.Values.Sum(it => WeightOf(it.rid) * it.count);
        }

        float MaxLoad(FightPlayer fp)
        {
            BackpackInfo bp;
            return m_data.backpacks.TryGetValue(fp.player.equipBackpack, out bp) ? bp.SpaceAdd : 0f;
        }

        #endregion

        #region picking up

        /// <summary>PICK_ITEM: an item on the ground (or a whole parcel's item of that uid) taken by a player standing by it.</summary>
        void PickItem(Fight f, FightPlayer fp, CMD_PICK_ITEM_Data d)
        {
            SceneItem it;
            if (!f.items.TryGetValue(d.SceneItemUId, out it))
            {
                return;
            }
            if (!Near(fp, it.x, it.y, it.z))
            {
                Log.Warn("fight " + f.uid + ": " + fp.uid + " at " + (int)fp.x + "," + (int)fp.z + " too far from item " + it.uid + " at " + (int)it.x + "," + (int)it.z);
                return;
            }
            int taken = Take(f, fp, it, (int)d.WeaponSlot, (int)d.EquipmentSlot);
            if (taken <= 0)
            {
                return;
            }
            it.count -= taken;
            Log.Info("fight " + f.uid + ": " + fp.uid + " picks up " + taken + " of " + it.rid);
            if (it.count <= 0 || KindOf(it.rid) == ItemType.Firearms)
            {
                f.items.Remove(it.uid);
                ToAll(f, o => new PmUpdate(PMI.FightScenePM).Remove(PMI.FightScenePM_spawnItems, it.uid));
            }
            else
            {
                ToAll(f, o => new PmUpdate(PMI.FightScenePM).Int(PMI.FightScenePM_spawnItems_count, it.count, it.uid));
            }
        }

        /// <summary>PICK_PARCEL: one item out of a parcel; an emptied parcel goes away.</summary>
        void PickParcel(Fight f, FightPlayer fp, CMD_PICK_PARCEL_Data d)
        {
            Parcel parcel;
            SceneItem it;
            if (!f.parcels.TryGetValue(d.SceneParcelUId, out parcel) || !parcel.items.TryGetValue(d.ParcelItemUId, out it))
            {
                return;
            }
            if (!Near(fp, parcel.x, parcel.y, parcel.z))
            {
                Log.Warn("fight " + f.uid + ": " + fp.uid + " too far from parcel " + parcel.uid);
                return;
            }
            int taken = Take(f, fp, it, (int)d.WeaponSlot, (int)d.EquipmentSlot);
            if (taken <= 0)
            {
                return;
            }
            it.count -= taken;
            if (it.count > 0 && KindOf(it.rid) != ItemType.Firearms)
            {
                ToAll(f, o => new PmUpdate(PMI.FightScenePM).Int(PMI.FightScenePM_spawnParcels_items_count, it.count, parcel.uid, it.uid));
                return;
            }
            parcel.items.Remove(it.uid);
            if (parcel.items.Count > 0)
            {
                ToAll(f, o => new PmUpdate(PMI.FightScenePM).Remove(PMI.FightScenePM_spawnParcels_items, it.uid, parcel.uid));
            }
            else
            {
                f.parcels.Remove(parcel.uid);
                ToAll(f, o => new PmUpdate(PMI.FightScenePM).Remove(PMI.FightScenePM_spawnParcels, parcel.uid));
            }
        }

        /// <summary>A player standing close enough to act (FightConfig.actionTolerntDist, on the ground plane, with room for the lag).</summary>
        bool Near(FightPlayer fp, float x, float y, float z)
        {
            if (!fp.hasSnapshot)
            {
                return true;
            }
            float reach = m_data.fightConfig.ByteBuffer != null && m_data.fightConfig.ActionTolerntDist > 0 ? m_data.fightConfig.ActionTolerntDist : 2.5f;
            float dx = fp.x - x, dz = fp.z - z;
            return dx * dx + dz * dz <= (reach * 2) * (reach * 2);
        }

        /// <summary>Puts (some of) an item with the player: a firearm in a weapon slot, a grenade in slot 4, equipment
        /// in its slot, anything else in the backpack as far as its load allows. Returns how many were taken.</summary>
        int Take(Fight f, FightPlayer fp, SceneItem it, int weaponSlot, int equipmentSlot)
        {
            switch (KindOf(it.rid))
            {
                case ItemType.Firearms:
                {
                    int slot = weaponSlot == (int)WeaponSlotType.SLOT1 || weaponSlot == (int)WeaponSlotType.SLOT2 ? weaponSlot
                        : fp.weapons[(int)WeaponSlotType.SLOT1].rid == -1 ? (int)WeaponSlotType.SLOT1
                        : fp.weapons[(int)WeaponSlotType.SLOT2].rid == -1 ? (int)WeaponSlotType.SLOT2 : fp.activeSlot == 2 ? 2 : 1;
                    WeaponSlot w = fp.weapons[slot];
                    if (w.rid != -1)
                    {
                        DropToGround(f, fp, w.rid, 1, w.ammo);
                    }
                    w.uid = it.uid;
                    w.rid = it.rid;
                    w.ammo = it.ammo;
                    PmUpdate u = new PmUpdate(PMI.FightScenePM).Add(PMI.FightScenePM_remotePlayers_weaponSlot, WeaponFields(slot, w), fp.uid, slot);
                    if (fp.activeSlot == 0)
                    {
                        fp.activeSlot = slot;
                        u.Int(PMI.FightScenePM_remotePlayers_activeWeaponSlot, slot, fp.uid);
                    }
                    ToAll(f, o => u);
                    return 1;
                }
                case ItemType.Grenade:
                {
                    WeaponSlot g = fp.weapons[(int)WeaponSlotType.SLOT4];
                    if (g.rid == -1)
                    {
                        g.uid = it.uid;
                        g.rid = it.rid;
                        g.ammo = 1;
                        ToAll(f, o => new PmUpdate(PMI.FightScenePM).Add(PMI.FightScenePM_remotePlayers_weaponSlot, WeaponFields(4, g), fp.uid, 4));
                        return 1 + AddToBackpack(fp, it.rid, it.count - 1);
                    }
                    return AddToBackpack(fp, it.rid, it.count);
                }
                case ItemType.Equipment:
                {
                    Equipment e;
                    if (!m_data.equipments.TryGetValue(it.rid, out e))
                    {
                        return 0;
                    }
                    int slot = e.EquipmentSlotType;
                    int old;
                    if (fp.equipment.TryGetValue(slot, out old) && old != 0)
                    {
                        DropToGround(f, fp, old, 1, 0);
                    }
                    fp.equipment[slot] = it.rid;
                    ToAll(f, o => new PmUpdate(PMI.FightScenePM).Add(PMI.FightScenePM_remotePlayers_equipmentSlot, EquipmentFields(slot, it.rid), fp.uid, slot));
                    return 1;
                }
                default:
                    return AddToBackpack(fp, it.rid, it.count);
            }
        }

        /// <summary>Adds up to count of an item to the backpack, as far as the load allows; returns how many went in.</summary>
        int AddToBackpack(FightPlayer fp, int rid, int count)
        {
            if (count <= 0)
            {
                return 0;
            }
            float weight = WeightOf(rid);
            float max = MaxLoad(fp);
            if (weight > 0f && max > 0f)
            {
                count = Math.Min(count, (int)Math.Floor((max - Load(fp)) / weight + 1e-4));
            }
            if (count <= 0)
            {
                return 0;
            }
            SceneItem bag = fp.backpack.Values.FirstOrDefault(b => b.rid == rid);
            PmUpdate u = new PmUpdate(PMI.FightPlayerPM);
            if (bag == null)
            {
                bag = new SceneItem { uid = rid, rid = rid, count = count };   // keyed by rid, as the client looks items up
                fp.backpack.Add(bag.uid, bag);
                u.Add(PMI.FightPlayerPM_backpack_items, BackpackItemFields(bag), bag.uid);
            }
            else
            {
                bag.count += count;
                u.Int(PMI.FightPlayerPM_backpack_items_count, bag.count, bag.uid);
            }
            u.Float(PMI.FightPlayerPM_backpack_currentLoad, Load(fp));
            SendPm(fp, u);
            return count;
        }

        /// <summary>Takes up to count of an item out of the backpack; returns how many were there.</summary>
        int TakeFromBackpack(FightPlayer fp, int rid, int count)
        {
            SceneItem bag = fp.backpack.Values.FirstOrDefault(b => b.rid == rid);
            if (bag == null || count <= 0)
            {
                return 0;
            }
            int n = Math.Min(count, bag.count);
            bag.count -= n;
            PmUpdate u = new PmUpdate(PMI.FightPlayerPM);
            if (bag.count <= 0)
            {
                fp.backpack.Remove(bag.uid);
                u.Remove(PMI.FightPlayerPM_backpack_items, bag.uid);
            }
            else
            {
                u.Int(PMI.FightPlayerPM_backpack_items_count, bag.count, bag.uid);
            }
            u.Float(PMI.FightPlayerPM_backpack_currentLoad, Load(fp));
            SendPm(fp, u);
            return n;
        }

        void DropToGround(Fight f, FightPlayer fp, int rid, int count, int ammo)
        {
            SceneItem it = NewItem(f, rid, count, fp.x, fp.y, fp.z);
            it.ammo = ammo;
            ToAll(f, o => new PmUpdate(PMI.FightScenePM).Add(PMI.FightScenePM_spawnItems, ItemFields(it), it.uid));
        }

        /// <summary>DROP_ITEM: a backpack item, a weapon or a piece of equipment put on the ground at the player's feet.</summary>
        void DropItem(Fight f, FightPlayer fp, CMD_DROP_ITEM_Data d)
        {
            int slot = (int)d.WeaponSlot;
            WeaponSlot w;
            if (slot != 0 && fp.weapons.TryGetValue(slot, out w) && w.rid != -1)
            {
                DropToGround(f, fp, w.rid, 1, w.ammo);
                w.rid = -1;
                w.ammo = 0;
                PmUpdate u = new PmUpdate(PMI.FightScenePM).Add(PMI.FightScenePM_remotePlayers_weaponSlot, WeaponFields(slot, w), fp.uid, slot);
                if (fp.activeSlot == slot)
                {
                    fp.activeSlot = 0;
                    u.Int(PMI.FightScenePM_remotePlayers_activeWeaponSlot, 0, fp.uid);
                }
                ToAll(f, o => u);
                return;
            }
            int eq;
            if (d.EquipmentSlot != EquipmentType.NO_EQUIPMENT_SLOT && fp.equipment.TryGetValue((int)d.EquipmentSlot, out eq) && eq != 0)
            {
                fp.equipment.Remove((int)d.EquipmentSlot);
                DropToGround(f, fp, eq, 1, 0);
                ToAll(f, o => new PmUpdate(PMI.FightScenePM).Remove(PMI.FightScenePM_remotePlayers_equipmentSlot, (int)d.EquipmentSlot, fp.uid));
                return;
            }
            int n = TakeFromBackpack(fp, d.Rid, d.Count > 0 ? d.Count : int.MaxValue);
            if (n > 0)
            {
                DropToGround(f, fp, d.Rid, n, 0);
            }
        }

        /// <summary>A dead player's box (FightConfig.playerDeadDropPackageRid) with everything the player carried.</summary>
        void DeadParcel(Fight f, FightPlayer fp)
        {
            Parcel p = new Parcel { uid = f.nextItemUid++, x = fp.x, y = fp.y, z = fp.z };
            p.rid = m_data.fightConfig.ByteBuffer != null ? m_data.fightConfig.PlayerDeadDropPackageRid : 0;
            foreach (WeaponSlot w in fp.weapons.Values.Where(w => w.rid != -1))
            {
                SceneItem it = new SceneItem { uid = f.nextItemUid++, rid = w.rid, count = 1, ammo = w.ammo };
                p.items.Add(it.uid, it);
                w.rid = -1;
                w.ammo = 0;
            }
            foreach (int rid in fp.equipment.Values.Where(r => r != 0))
            {
                SceneItem it = new SceneItem { uid = f.nextItemUid++, rid = rid, count = 1 };
                p.items.Add(it.uid, it);
            }
            fp.equipment.Clear();
            foreach (SceneItem b in fp.backpack.Values)
            {
                p.items.Add(b.uid, b);
            }
            fp.backpack.Clear();
            if (p.items.Count == 0)
            {
                return;
            }
            f.parcels.Add(p.uid, p);
            ToAll(f, o => new PmUpdate(PMI.FightScenePM).Add(PMI.FightScenePM_spawnParcels, ParcelFields(p), p.uid));
        }

        #endregion

        #region weapons

        /// <summary>RELOAD_WEAPON: the active firearm filled from the backpack's bullets of its kind (in a Titan fight,
        /// which has no pack ammo, refilled).</summary>
        void Reload(Fight f, FightPlayer fp)
        {
            WeaponSlot w;
            Firearms gun;
            if (!fp.weapons.TryGetValue(fp.activeSlot, out w) || !m_data.firearms.TryGetValue(w.rid, out gun))
            {
                return;
            }
            int bullet = BulletOf(gun);
            int n = IsTitan(f) ? gun.AmmoPerMag - w.ammo : TakeFromBackpack(fp, bullet, gun.AmmoPerMag - w.ammo);
            if (n <= 0)
            {
                return;
            }
            w.ammo += n;
            int slot = fp.activeSlot;
            ToAll(f, o => new PmUpdate(PMI.FightScenePM).Int(PMI.FightScenePM_remotePlayers_weaponSlot_rest_ammo, w.ammo, fp.uid, slot));
            SendPm(fp, new PmUpdate(PMI.FightPlayerPM).Bool(PMI.FightPlayerPM_weaponReload_ACK, true));
        }

        void ChangeWeapon(Fight f, FightPlayer fp, CMD_CHANGE_WEAPON_Data d)
        {
            int slot = (int)d.Slot;
            WeaponSlot w;
            if (slot != 0 && (!fp.weapons.TryGetValue(slot, out w) || w.rid == -1))
            {
                return;
            }
            fp.activeSlot = slot;
            Log.Info("fight " + f.uid + ": " + fp.uid + " holds slot " + slot);
            ToAll(f, o => new PmUpdate(PMI.FightScenePM).Int(PMI.FightScenePM_remotePlayers_activeWeaponSlot, slot, fp.uid));
        }

        /// <summary>EQUIP_GRENADE: a grenade of the backpack into slot 4 (the one there goes back to the backpack).</summary>
        void EquipGrenade(Fight f, FightPlayer fp, int rid)
        {
            if (KindOf(rid) != ItemType.Grenade || TakeFromBackpack(fp, rid, 1) == 0)
            {
                return;
            }
            WeaponSlot g = fp.weapons[(int)WeaponSlotType.SLOT4];
            if (g.rid != -1)
            {
                AddToBackpack(fp, g.rid, 1);
            }
            g.uid = f.nextItemUid++;
            g.rid = rid;
            g.ammo = 1;
            ToAll(f, o => new PmUpdate(PMI.FightScenePM).Add(PMI.FightScenePM_remotePlayers_weaponSlot, WeaponFields(4, g), fp.uid, 4));
        }

        #endregion

        #region grenades

        /// <summary>THROW_GRENADE: the grenade of slot 4 flies (throwGrenades); the next of its kind from the backpack takes its place.</summary>
        void Throw(Fight f, FightPlayer fp, CMD_THROW_GRENADE_Data d)
        {
            WeaponSlot g = fp.weapons[(int)WeaponSlotType.SLOT4];
            GrenadeRow row;
            if (g.rid == -1 || !m_data.grenades.TryGetValue(g.rid, out row))
            {
                return;
            }
            ThrownGrenade t = new ThrownGrenade
            {
                uid = ++f.grenadeSeq,
                rid = g.rid,
                owner = fp.uid,
                x = d.X, y = d.Y, z = d.Z,
                explodeAt = DateTime.UtcNow.AddSeconds(Math.Max(0.1f, row.LifeTime)),
            };
            f.grenades.Add(t.uid, t);
            ToAll(f, o => new PmUpdate(PMI.FightScenePM).Add(PMI.FightScenePM_throwGrenades, new PmFields()
                .Int(PMI.FightScenePM_throwGrenades_uid, t.uid)
                .Int(PMI.FightScenePM_throwGrenades_rid, t.rid)
                .Int(PMI.FightScenePM_throwGrenades_seq, d.Seq)
                .Int(PMI.FightScenePM_throwGrenades_ownerUid, fp.uid)
                .Bytes(PMI.FightScenePM_throwGrenades_pos, Vec3Blob(d.X, d.Y, d.Z))
                .Bytes(PMI.FightScenePM_throwGrenades_dir, Vec3Blob(d.FireX, d.FireY, d.FireZ)), t.uid));
            int rid = g.rid;
            g.rid = -1;
            g.ammo = 0;
            if (TakeFromBackpack(fp, rid, 1) > 0)
            {
                g.uid = f.nextItemUid++;
                g.rid = rid;
                g.ammo = 1;
            }
            ToAll(f, o => new PmUpdate(PMI.FightScenePM).Add(PMI.FightScenePM_remotePlayers_weaponSlot, WeaponFields(4, g), fp.uid, 4));
        }

        /// <summary>SYNC_GRENADE: where the thrower's client sees its grenade now.</summary>
        void SyncGrenade(Fight f, FightPlayer fp, CMD_SYNC_GRENADE_Data d)
        {
            ThrownGrenade t;
            if (f.grenades.TryGetValue(d.Uid, out t) && t.owner == fp.uid)
            {
                t.x = d.X;
                t.y = d.Y;
                t.z = d.Z;
            }
        }

        /// <summary>Grenades whose time is up explode: damage by each player's distance from the last reported point.</summary>
        void UpdateGrenades(Fight f)
        {
            foreach (ThrownGrenade t in f.grenades.Values.Where(g => DateTime.UtcNow >= g.explodeAt).ToList())
            {
                f.grenades.Remove(t.uid);
                ToAll(f, o => new PmUpdate(PMI.FightScenePM)
                    .Remove(PMI.FightScenePM_throwGrenades, t.uid)
                    .Add(PMI.FightScenePM_grenadesExplosionPoints, new PmFields()
                        .Int(PMI.FightScenePM_grenadesExplosionPoints_uid, t.uid)
                        .Int(PMI.FightScenePM_grenadesExplosionPoints_rid, t.rid)
                        .Bytes(PMI.FightScenePM_grenadesExplosionPoints_pos, Vec3Blob(t.x, t.y, t.z)), t.uid));
                FightPlayer thrower = f.Get(t.owner);
                GrenadeRow row = m_data.grenades[t.rid];
                foreach (FightPlayer target in f.players.Where(p => !p.dead && !p.left).ToList())
                {
                    int damage = GrenadeDamage(row, target.x - t.x, target.y - t.y, target.z - t.z);
                    if (damage > 0 && thrower != null)
                    {
                        Hit(f, thrower, target.uid, t.rid, damage, false, Io.Dranonix.ChijiProtocol.Pb.KillByType.Explosion);
                    }
                }
            }
        }

        /// <summary>The damage at a distance, by the rule of the client's local server: full within the inner radius,
        /// then Damage decaying by up to MaxDecayRatio (by the distance share between the radii) out to the explosion radius.</summary>
        public static int GrenadeDamage(GrenadeRow g, float dx, float dy, float dz)
        {
            float distance = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (distance <= g.InnerDamageRadius)
            {
                return g.Damage;
            }
            if (distance <= g.ExplodeRadius)
            {
                float ratio = (distance - g.InnerDamageRadius) / Math.Max(0.001f, g.ExplodeRadius - g.InnerDamageRadius);
                return Math.Max(0, (int)Math.Round(g.Damage * (1f - ratio * g.MaxDecayRatio), MidpointRounding.AwayFromZero));
            }
            return 0;
        }

        #endregion
    }
}
