/*
 * Init stores the titan's uid, its data sheet and this object's collider. Update then runs every
 * 0.2 s while the host drives that titan: it scans the collider's area and sends one pickup
 * request per wanted item. Each request puts the item's uid in m_pickTimes for one second, counted
 * down every frame, so repeated scans skip that item until the time runs out.
 */
using System.Collections.Generic;
using UnityEngine;
using Chiji.Game.Data;
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.Game.Weapon;
using Chiji.Util;

/// <summary>
/// The titan's own auto pick-up (beside the player's AutoPick): sits on the titan model's "AutoPickCollider" and,
/// while the host drives this titan, picks up the supplies that are used at once (energy cells, batteries) that
/// lie inside that collider. A battery is left on the ground while the titan's HP is full.
/// </summary>
public class TitanAutoPick : MonoBehaviour
{
    private const float CheckInterval = 0.2f;
    private const float PickLimitTime = 1f;   // one request per item while the server's answer is on its way

    private int m_titanUid;
    private IEntityDataSheet m_dataSheet;
    private Collider m_collider;
    private float m_checkTime;
    /// <summary>
    /// Item uid to seconds left before another request may be sent for it.
    /// </summary>
    private readonly Dictionary<int, float> m_pickTimes = new Dictionary<int, float>();
    /// <summary>
    /// Reused buffer for the uids whose time ran out this frame.
    /// </summary>
    private readonly List<int> m_expired = new List<int>();

    public void Init(int titanUid, IEntityDataSheet dataSheet)
    {
        m_titanUid = titanUid;
        m_dataSheet = dataSheet;
        m_collider = GetComponent<Collider>();
    }

    void Update()
    {
        UpdatePickTimes(Time.deltaTime);

        m_checkTime += Time.deltaTime;
        if (m_checkTime < CheckInterval)
        {
            return;
        }
        // Any time over the interval is dropped: with 0.15 s frames the check runs at 0.30 s, then
        // again at 0.60 s.
        m_checkTime = 0f;

        if (m_collider == null || !CtiUtility.IsHostPlayerValid())
        {
            return;
        }
        if (CtiUtility.GetVehicleDriver(m_titanUid) != Singleton<CtiPlayerManager>.instance.HostPlayerID)
        {
            return;
        }

        Bounds area = m_collider.bounds;
        // A sphere with the half-diagonal as its radius encloses the collider's box, and trigger
        // colliders are included; the Intersects test below keeps only hits whose boxes overlap
        // that box.
        Collider[] arr = Physics.OverlapSphere(area.center, area.extents.magnitude, Physics.AllLayers, QueryTriggerInteraction.Collide);
        for (int i = 0; i < arr.Length; ++i)
        {
            if (!area.Intersects(arr[i].bounds))
            {
                continue;
            }
            ItemSpawnWrapper item = arr[i].GetComponent<ItemSpawnWrapper>();
            if (item == null || item.GetEntity() == null || item.GetEntity().miCount <= 0)
            {
                continue;
            }
            if (m_pickTimes.ContainsKey(item.uid) || !WantsItem(item.GetEntity().miRid))
            {
                continue;
            }
            // Marked before the request is sent, so later scans within one second skip this uid.
            m_pickTimes[item.uid] = PickLimitTime;
            CtiCommoncmd.instance.PickUpItem(item.uid);
        }
    }

    private bool WantsItem(int rid)
    {
        ItemDataManager.ItemDataCtx ctx = Singleton<ItemDataManager>.instance.GetItem(rid);
        if (ctx == null || ctx.meType != ItemDataManager.E_TYPE.E_SUPPLY)
        {
            return false;
        }
        CtiSupplyData supply = ctx.mData as CtiSupplyData;
        if (supply == null || !supply.mbAutoUse)
        {
            return false;
        }
        // Items that add titan HP are refused only at full HP; without a data sheet this check is
        // skipped and the item is taken.
        if (supply.miTitanHpPlus > 0 && m_dataSheet != null && m_dataSheet.Hp >= m_dataSheet.MaxHp)
        {
            return false;
        }
        return true;
    }

    private void UpdatePickTimes(float deltaTime)
    {
        if (m_pickTimes.Count == 0)
        {
            return;
        }
        m_expired.Clear();
        // The keys are copied so entries can be rewritten during the walk; expired ones are
        // removed after it.
        List<int> keys = new List<int>(m_pickTimes.Keys);
        for (int i = 0; i < keys.Count; ++i)
        {
            float left = m_pickTimes[keys[i]] - deltaTime;
            if (left <= 0f)
            {
                m_expired.Add(keys[i]);
            }
            else
            {
                m_pickTimes[keys[i]] = left;
            }
        }
        for (int i = 0; i < m_expired.Count; ++i)
        {
            m_pickTimes.Remove(m_expired[i]);
        }
    }
}
