using io.dranonix.chiji_protocol;
public static class ItemUtility
{
    /// <summary>
    /// rid 的千位前缀对应 ItemType
    /// </summary>
    public static ItemType GetTypeByRid(int rid)
    {
        return (ItemType)(rid/1000);
    }

}
