namespace Chiji.Gameplay.Utilities
{
    /// <summary>Kind of value a setting holds (SettingElement.ElementType).</summary>
    public enum ESettingElementType
    {
        Bool,
        Int,
        Float,
        String,
        Enum,
    }
}
