using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SA.Common
{
    /// <summary>
    /// Loads the game's assets by path ("Exporter/..."), through the engine's Resources, and keeps them by
    /// path. Each asset belongs to the group its path names (UI, effects, heroes, weapons); a group can be
    /// unloaded at once, except the assets loaded as resident.
    /// </summary>
    public class ResourceManager : Singleton<ResourceManager>
    {
        private class Entry
        {
            public Resource_t resource;
            public bool resident;
            public bool hasTag;
            public ResourceGroupInfo_t.E_TAG_TYPE tag;
        }

        /// <summary>True while a battle runs.</summary>
        public static bool isBattleState = false;

        private readonly Dictionary<string, Entry> m_loaded = new Dictionary<string, Entry>();
        private bool m_residentLoaded;

        public GameObject GetPrefab(string path, bool bResident = false)
        {
            Resource_t res = GetAsset(path, typeof(GameObject), eResourceType.E_Prefab, bResident, false);
            return res != null ? res.m_content as GameObject : null;
        }

        public Texture GetTexture(string path)
        {
            Resource_t res = GetAsset(path, typeof(Texture), eResourceType.E_Prefab, false, false);
            return res != null ? res.m_content as Texture : null;
        }

        /// <summary>
        /// The asset at <paramref name="path"/> of type <paramref name="type"/>, loaded once and then kept.
        /// A resident asset stays loaded when its group is unloaded. Loading is immediate
        /// (<paramref name="bAsync"/> gives the same result).
        /// </summary>
        public Resource_t GetAsset(string path, Type type, eResourceType resType, bool bResident, bool bAsync)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string key = type.FullName + "|" + path;
            Entry entry;
            if (m_loaded.TryGetValue(key, out entry) && entry.resource.m_content != null)
            {
                entry.resident |= bResident;
                return entry.resource;
            }

            UnityEngine.Object asset = Resources.Load(path, type);
            if (asset == null)
            {
                Debug.LogWarning("ResourceManager: no asset at " + path);
                return null;
            }
            entry = new Entry();
            entry.resource = new Resource_t();
            entry.resource.m_content = asset;
            entry.resident = bResident;
            entry.hasTag = TagOf(path, out entry.tag);
            m_loaded[key] = entry;
            return entry.resource;
        }

        /// <summary>Forgets the loaded assets of a group, except the resident ones.</summary>
        public void UnloadAssetBundlesByTag(ResourceGroupInfo_t.E_TAG_TYPE tag)
        {
            List<string> drop = new List<string>();
            foreach (KeyValuePair<string, Entry> kv in m_loaded)
            {
                if (kv.Value.hasTag && kv.Value.tag == tag && !kv.Value.resident)
                {
                    drop.Add(kv.Key);
                }
            }
            for (int i = 0; i < drop.Count; ++i)
            {
                m_loaded.Remove(drop[i]);
            }
        }

        /// <summary>Logs how many assets are loaded, by group.</summary>
        public void Profile()
        {
            int resident = 0, untagged = 0;
            Dictionary<ResourceGroupInfo_t.E_TAG_TYPE, int> byTag = new Dictionary<ResourceGroupInfo_t.E_TAG_TYPE, int>();
            foreach (Entry e in m_loaded.Values)
            {
                if (e.resident) resident++;
                if (!e.hasTag) { untagged++; continue; }
                int n;
                byTag.TryGetValue(e.tag, out n);
                byTag[e.tag] = n + 1;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("ResourceManager: ").Append(m_loaded.Count).Append(" assets loaded (")
              .Append(resident).Append(" resident, ").Append(untagged).Append(" in no group");
            foreach (KeyValuePair<ResourceGroupInfo_t.E_TAG_TYPE, int> kv in byTag)
            {
                sb.Append(", ").Append(kv.Key).Append(' ').Append(kv.Value);
            }
            sb.Append(')');
            Debug.Log(sb.ToString());
        }

        /// <summary>
        /// Loads the assets every scene needs before the game starts; here there is no asset bundle, so it
        /// only marks them loaded, a frame later as a coroutine.
        /// </summary>
        public IEnumerator LoadResidentAssetBundles()
        {
            if (!m_residentLoaded)
            {
                yield return null;
                m_residentLoaded = true;
            }
        }

        public override void UnInit()
        {
            m_loaded.Clear();
        }

        // The group of an asset is the first path part that names one: "UI", "Effect", "Character"/"Hero",
        // "Weapon"/"Firearms".
        private static bool TagOf(string path, out ResourceGroupInfo_t.E_TAG_TYPE tag)
        {
            string[] parts = path.Replace('\\', '/').Split('/');
            for (int i = 0; i < parts.Length; ++i)
            {
                string p = parts[i];
                if (p == "UI") { tag = ResourceGroupInfo_t.E_TAG_TYPE.E_UI; return true; }
                if (p == "Effect") { tag = ResourceGroupInfo_t.E_TAG_TYPE.E_EFFECT; return true; }
                if (p == "Character" || p == "Hero") { tag = ResourceGroupInfo_t.E_TAG_TYPE.E_HERO; return true; }
                if (p == "Weapon" || p == "Firearms") { tag = ResourceGroupInfo_t.E_TAG_TYPE.E_WEAPON; return true; }
            }
            tag = ResourceGroupInfo_t.E_TAG_TYPE.E_UI;
            return false;
        }
    }
}
