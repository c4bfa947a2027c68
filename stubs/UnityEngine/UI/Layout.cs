// Stand-in for Unity's UnityEngine.UI.LayoutElement and LayoutRebuilder. No automatic layout runs here: the element
// holds its settings and a rebuild request has nothing to do.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unity's LayoutElement also has min, preferred and flexible sizes.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public virtual bool ignoreLayout { get; set; }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
