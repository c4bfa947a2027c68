namespace SA.Common
{
    /// <summary>An asset loaded by ResourceManager.</summary>
    public class Resource_t
    {
        /// <summary>The loaded asset (null when the path gave nothing).</summary>
        public UnityEngine.Object m_content;
    }

    /// <summary>Kinds of asset that ResourceManager.GetAsset loads.</summary>
    public enum eResourceType
    {
        E_Prefab,
    }

    /// <summary>Groups of loaded assets that can be unloaded together.</summary>
    public static class ResourceGroupInfo_t
    {
        public enum E_TAG_TYPE
        {
            E_EFFECT,
            E_HERO,
            E_WEAPON,
            E_UI,
        }
    }
}
