// Stand-in for Unity's UnityEngine.UI graphics: Graphic, MaskableGraphic, Image, Text and VertexHelper.
// Nothing is drawn: a graphic holds its colour, material and raycast flag, an image its sprite and fill, and a text
// its string, measured as a plain font of fixed advance so that layout code gets sensible preferred sizes.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // The mesh a graphic builds; nothing is drawn, so it keeps no vertices.
    public class VertexHelper
    {
        public void Clear() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private Material m_Material;

        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public virtual Material material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        // Builds the graphic's mesh; the base quad is the rectangle.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        private float m_FillAmount = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        // Whether a screen point hits the image: any point inside its rectangle.
        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
        {
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, screenPoint, eventCamera);
        }
    }

    public class Text : MaskableGraphic
    {
        // Advance of a narrow character and line height, as fractions of the font size.
        private const float NarrowAdvance = 0.5f;
        private const float LineHeight = 1.15f;

        private string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public int fontSize { get; set; } = 14;

        private static float Advance(char c, int size)
        {
            return (c < 0x2E80 ? NarrowAdvance : 1f) * size;
        }

        private static float LineWidth(string line, int size)
        {
            float w = 0f;
            foreach (char c in line) w += Advance(c, size);
            return w;
        }

        private string[] Lines()
        {
            return StripTags(m_Text).Replace("\r", "").Split('\n');
        }

        // Rich-text tags such as <color=#fff> take no room.
        private static string StripTags(string s)
        {
            return System.Text.RegularExpressions.Regex.Replace(s, "</?(b|i|size|color)(=[^>]*)?>", "");
        }

        public float preferredWidth
        {
            get
            {
                float w = 0f;
                foreach (string line in Lines()) w = Mathf.Max(w, LineWidth(line, fontSize));
                return w;
            }
        }

        // Height of the text wrapped to the width of its rectangle.
        public float preferredHeight
        {
            get
            {
                if (m_Text.Length == 0) return 0f;
                RectTransform rt = rectTransform;
                float width = rt != null ? rt.rect.width : 0f;
                int lines = 0;
                foreach (string line in Lines())
                {
                    float w = LineWidth(line, fontSize);
                    lines += width > 0f && w > width ? Mathf.CeilToInt(w / width) : 1;
                }
                return lines * fontSize * LineHeight;
            }
        }
    }
}
