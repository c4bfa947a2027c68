/// <summary>An object that goes back to its pool when released.</summary>
public interface ISmartObj
{
    void Release();
}

/// <summary>
/// Base of the pooled objects that SmartReferencePool hands out. Release() clears the object
/// (OnRelease) and gives it back to its pool, where the next Fetch reuses it.
/// </summary>
public abstract class AbstractSmartObj : ISmartObj
{
    // The pool this object returns to; null for an object made with new.
    internal SmartReferencePool.IPool m_ownerPool;
    // True while the object sits in its pool, so that a second Release is ignored.
    internal bool m_inPool;

    public virtual void Release()
    {
        if (m_inPool)
        {
            return;
        }
        OnRelease();
        if (m_ownerPool != null)
        {
            m_inPool = true;
            m_ownerPool.Return(this);
        }
    }

    /// <summary>Clears what the object holds before it goes back to the pool.</summary>
    public virtual void OnRelease()
    {
    }

    public virtual void Reset()
    {
    }
}

/// <summary>Release helper for pool handles that may be null.</summary>
public static class PoolHandleExtension
{
    public static void Release(ISmartObj obj)
    {
        if (obj != null)
        {
            obj.Release();
        }
    }
}
