// Stand-in for Unity's UnityEngine.LayerMask (with the game's layer names).
namespace UnityEngine
{
    public struct LayerMask
    {
        // The project's layer table: Unity's built-in layers plus the game's own.
        private static readonly string[] s_LayerNames = BuildLayerNames();

        /// <summary>
        /// The layer names are fixed in this stub, while Unity reads them from the project's layer
        /// settings; slots left null here never match a name, so NameToLayer gives -1 for them.
        /// </summary>
        private static string[] BuildLayerNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            names[8] = "Player";
            names[9] = "Enemy";
            names[10] = "Vehicle";
            names[11] = "RemoteCollider";
            names[12] = "Door";
            names[13] = "Bullet";
            names[21] = "AnimLink";
            names[25] = "Weapon";
            names[26] = "TrapElement";
            return names;
        }

        private int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal)
        {
            LayerMask m;
            m.m_Mask = intVal;
            return m;
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            for (int i = 0; i < 32; i++)
            {
                if (s_LayerNames[i] == layerName) return i;
            }
            return -1;
        }
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) return 0;
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
