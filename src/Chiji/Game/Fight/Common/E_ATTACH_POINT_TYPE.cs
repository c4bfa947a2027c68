namespace Chiji.Game.Fight.Common
{
    /// <summary>
    /// Indices of a player's attach points (IEntityAttachPoint.GetAttachPoint): 0/1 left/right hand, 2/3 left/right
    /// back, 4/5 left/right waist. The back is the right back, where long guns are carried too.
    /// </summary>
    public static class E_ATTACH_POINT_TYPE
    {
        public const int BACK = 3;
    }
}
