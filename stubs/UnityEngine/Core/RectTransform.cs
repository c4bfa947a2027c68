// Stand-in for Unity's UnityEngine.RectTransform: a Transform with a size. Anchors and pivot sit at the
// centre (Unity's defaults), so anchoredPosition is the local x/y and rect is centred on the local origin.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);

        internal override void CopyLocalValues(Transform from)
        {
            base.CopyLocalValues(from);
            if (from is RectTransform r) m_SizeDelta = r.m_SizeDelta;
        }

        public Vector2 anchoredPosition
        {
            get { return new Vector2(m_LocalPosition.x, m_LocalPosition.y); }
            set { m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        // The rectangle in local space, centred on the pivot.
        public Rect rect
        {
            get { return new Rect(-0.5f * m_SizeDelta.x, -0.5f * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y); }
        }
    }
}
