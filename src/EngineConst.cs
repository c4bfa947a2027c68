/// <summary>Engine-wide constants.</summary>
public static class EngineConst
{
    /// <summary>Pool sizes of the pooled data objects by kind (first argument of SmartReferencePool.Fetch).</summary>
    public enum EPool
    {
        /// <summary>Small descriptive records, such as the shop's item infos.</summary>
        Meta = 32,
    }
}
