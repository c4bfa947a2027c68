using System;
using System.Collections.Generic;

/// <summary>
/// Countdown timers by id, advanced by the owner's Update(deltaTime). When a timer runs out OnTimeUp gets
/// its id; with AutoRemove the timer is then forgotten, otherwise it stays, no longer active, until it is
/// started again. A pooled object (SmartReferencePool): Release clears it.
/// </summary>
public class TimerMap : AbstractSmartObj
{
    /// <summary>The clock that the owner advances the timers with.</summary>
    public enum EType
    {
        GameTime,
        RealTime,
    }

    /// <summary>Pool sizes of the timer maps by use (first argument of SmartReferencePool.Fetch).</summary>
    public static class EResourceType
    {
        public const int BattleMapAttackWarn = 16;
    }

    /// <summary>Forget a timer once it has run out.</summary>
    public bool AutoRemove;

    /// <summary>Called with the id of each timer that runs out (or is forced out).</summary>
    public Action<int> OnTimeUp;

    private readonly Dictionary<int, float> m_remaining = new Dictionary<int, float>();
    private readonly List<int> m_expired = new List<int>();

    /// <summary>(Re)starts timer <paramref name="id"/> to run out after <paramref name="duration"/> seconds.</summary>
    public void Start(int id, float duration)
    {
        // A duration of 0 or less fires OnTimeUp at once, inside Start.
        m_remaining[id] = duration;
        if (duration <= 0f)
        {
            TimeUp(id);
        }
    }

    /// <summary>True while timer <paramref name="id"/> runs.</summary>
    public bool IsActive(int id)
    {
        float left;
        // False both for unknown ids and for run-out timers kept because AutoRemove is off.
        return m_remaining.TryGetValue(id, out left) && left > 0f;
    }

    public void Update(float deltaTime)
    {
        if (m_remaining.Count == 0)
        {
            return;
        }
        m_expired.Clear();
        // The keys are copied because writing values back while enumerating the dictionary would
        // throw.
        List<int> ids = new List<int>(m_remaining.Keys);
        for (int i = 0; i < ids.Count; ++i)
        {
            int id = ids[i];
            float left = m_remaining[id];
            if (left <= 0f)
            {
                continue; // already ran out, kept because AutoRemove is off
            }
            // There is no carry-over: a timer with 0.5 s left and a deltaTime of 2 simply runs out
            // once.
            left -= deltaTime;
            m_remaining[id] = left;
            if (left <= 0f)
            {
                m_expired.Add(id);
            }
        }
        // Callbacks run only after every timer has been stepped, so they may start or remove
        // timers freely.
        for (int i = 0; i < m_expired.Count; ++i)
        {
            TimeUp(m_expired[i]);
        }
    }

    /// <summary>Makes timer <paramref name="id"/> run out now.</summary>
    public void ForceTimeOut(int id)
    {
        if (m_remaining.ContainsKey(id))
        {
            // A timer that has already run out and is still kept fires OnTimeUp again. An unknown
            // id does nothing.
            m_remaining[id] = 0f;
            TimeUp(id);
        }
    }

    private void TimeUp(int id)
    {
        float left;
        // A callback may have restarted it meanwhile.
        if (!m_remaining.TryGetValue(id, out left) || left > 0f)
        {
            return;
        }
        if (AutoRemove)
        {
            // Removed before the callback, so a restart of the same id inside OnTimeUp is kept.
            m_remaining.Remove(id);
        }
        if (OnTimeUp != null)
        {
            OnTimeUp(id);
        }
    }

    public override void OnRelease()
    {
        m_remaining.Clear();
        m_expired.Clear();
        OnTimeUp = null;
        AutoRemove = false;
    }
}
