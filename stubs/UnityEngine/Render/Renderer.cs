// Stand-in for Unity's renderers (UnityEngine.Renderer, MeshRenderer, SpriteRenderer, LineRenderer, TrailRenderer)
// UnityEngine.TextMesh and UnityEngine.Rendering.ShadowCastingMode: plain components holding what is set on them.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];
        private bool m_Instanced;

        public bool enabled { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        // A renderer is seen when it is enabled on an active object (there is no culling here).
        public bool isVisible { get { return enabled && gameObject != null && gameObject.activeInHierarchy; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; m_Instanced = false; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = false; }
        }

        // Reading material gives this renderer its own copy of the shared material, as Unity does.
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) { m_Materials = new Material[] { new Material((Shader)null) }; m_Instanced = true; }
                else if (!m_Instanced) Instantiate();
                return m_Materials[0];
            }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; m_Instanced = true; }
        }

        public Material[] materials
        {
            get { if (!m_Instanced) Instantiate(); return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = true; }
        }

        private void Instantiate()
        {
            for (int i = 0; i < m_Materials.Length; i++)
            {
                if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]);
            }
            m_Instanced = true;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        private Sprite m_Sprite;
        private bool m_SpriteSet;

        // The art of a sprite renderer that was never given one is missing: a blank sprite named after its object.
        public Sprite sprite
        {
            get
            {
                // In Unity the sprite stays null until one is assigned.
                if (!m_SpriteSet)
                {
                    m_Sprite = new Sprite();
                    m_Sprite.name = name;
                    m_SpriteSet = true;
                }
                return m_Sprite;
            }
            set { m_Sprite = value; m_SpriteSet = true; }
        }

        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        private readonly List<Vector3> m_Positions = new List<Vector3>();

        public void SetVertexCount(int count)
        {
            if (count < 0) count = 0;
            while (m_Positions.Count > count) m_Positions.RemoveAt(m_Positions.Count - 1);
            while (m_Positions.Count < count) m_Positions.Add(Vector3.zero);
        }

        public void SetPositions(Vector3[] positions)
        {
            int n = System.Math.Min(positions.Length, m_Positions.Count);
            for (int i = 0; i < n; i++) m_Positions[i] = positions[i];
        }
    }

    public class TrailRenderer : Renderer { }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }
}
