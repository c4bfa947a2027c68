/*
 * Loads a fixed set of effect prefabs and one texture through ResourceManager into dictionaries
 * keyed by enum value, so battle code can fetch them by ID instead of by path. Preload fills both
 * maps and then reserves pooled instances of two effects. GetPrefab and GetTexture return null
 * until Preload has run and again after UnInit clears the maps.
 */
using SA.Common;
using System.Collections.Generic;
using UnityEngine;

namespace Chiji.Game
{
    public class BattlePrefabPreload : Singleton<BattlePrefabPreload>
    {
        /// <summary>
        /// Each member's int value is its key in mPrefabMap; every member currently has a matching
        /// Add in Preload, and a new member without one makes GetPrefab return null.
        /// </summary>
        public enum E_PREFAB_ID
        {
            E_EXPLOSION,
            E_SWIMWATER,
            E_HITBLOOD,
            E_BLOODDIR,
            E_SMOKEDIR,
            E_CAMERA_BLOOD,     //C端客户端特效
            E_AIRDROP_SMOKE,    //空投烟雾
            E_CAR_SPARKLE,
            E_CAR_BURNING,
            E_SKILL_HP,
            E_SKILL_ATK,
            E_SKILL_SPEED,
            E_SKILL_SOUND,
            E_SKILL_POISON,
            E_MOTO_BURNING,
            E_TITAN_DROP,
        }

        public enum E_TEXTURE_ID
        {
            E_BROKENCAR,
        }

        /// <summary>
        /// Keys are enum values cast to int; both maps are filled only by Preload and emptied only
        /// by UnInit.
        /// </summary>
        Dictionary<int, GameObject> mPrefabMap = new Dictionary<int, GameObject>();
        Dictionary<int, Texture> mTextureMap = new Dictionary<int, Texture>();
        /// <summary>
        /// Returns the preloaded prefab, or null for an ID not loaded; the ContainsKey check keeps
        /// a missing key from throwing KeyNotFoundException.
        /// </summary>
        public GameObject GetPrefab(E_PREFAB_ID prefabID)
        {
            int prefabKey = (int)prefabID;
            if (mPrefabMap.ContainsKey(prefabKey)) return mPrefabMap[prefabKey];
            return null;
        }

        public Texture GetTexture(E_TEXTURE_ID texID)
        {
            int texKey = (int)texID;
            if (mTextureMap.ContainsKey(texKey)) return mTextureMap[texKey];
            return null;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate key, so Preload may run only once
        /// between UnInit calls.
        /// </summary>
        public void Preload()
        {
            var expGo = Singleton<ResourceManager>.instance.GetPrefab("Exporter/Common/Effect/explosion", false);
            mPrefabMap.Add((int)E_PREFAB_ID.E_EXPLOSION, expGo);

            //水面波纹特效，游泳时出现
            var swimGo = Singleton<ResourceManager>.instance.GetPrefab("Exporter/Common/Effect/Swim", false);
            mPrefabMap.Add((int)E_PREFAB_ID.E_SWIMWATER, swimGo);


            var bloodGo = Singleton<ResourceManager>.instance.GetPrefab("Exporter/Common/Effect/hitblood", false);
            mPrefabMap.Add((int)E_PREFAB_ID.E_HITBLOOD, bloodGo);

            var bloodDirGo = Singleton<ResourceManager>.instance.GetPrefab("Exporter/Common/Effect/blooddirection", false);
            mPrefabMap.Add((int)E_PREFAB_ID.E_BLOODDIR, bloodDirGo);

            var smokedirGo = Singleton<ResourceManager>.instance.GetPrefab("Exporter/Common/Effect/smokedirection", false);
            mPrefabMap.Add((int)E_PREFAB_ID.E_SMOKEDIR, smokedirGo);

            var hudBloodGo = Singleton<ResourceManager>.instance.GetPrefab("Exporter/Common/Effect/bloodEffect", false);
            mPrefabMap.Add((int)E_PREFAB_ID.E_CAMERA_BLOOD, hudBloodGo);

            var hudSmokeGo = Singleton<ResourceManager>.instance.GetPrefab("Exporter/Common/Effect/red_smoke", false);
            mPrefabMap.Add((int)E_PREFAB_ID.E_AIRDROP_SMOKE, hudSmokeGo);

            var sparkleGo = Singleton<ResourceManager>.instance.GetPrefab("Exporter/Common/Effect/car_Sparkle", false);
            mPrefabMap.Add((int)E_PREFAB_ID.E_CAR_SPARKLE, sparkleGo);

            var carfireGo = Singleton<ResourceManager>.instance.GetPrefab("Exporter/Common/Effect/car_fire", false);
            mPrefabMap.Add((int)E_PREFAB_ID.E_CAR_BURNING, carfireGo);

            // buff Prefab
            var hp = Singleton<ResourceManager>.instance.GetPrefab("Exporter/Common/Effect/jiaxue", false);
            mPrefabMap.Add((int)E_PREFAB_ID.E_SKILL_HP, hp);

            var atk = Singleton<ResourceManager>.instance.GetPrefab("Exporter/Common/Effect/jiagong", false);
            mPrefabMap.Add((int)E_PREFAB_ID.E_SKILL_ATK, atk);

            var speed = Singleton<ResourceManager>.instance.GetPrefab("Exporter/Common/Effect/jiasu", false);
            mPrefabMap.Add((int)E_PREFAB_ID.E_SKILL_SPEED, speed);

            var sound = Singleton<ResourceManager>.instance.GetPrefab("Exporter/Common/Effect/jiaxiaoyin", false);
            mPrefabMap.Add((int)E_PREFAB_ID.E_SKILL_SOUND, sound);

            var poison = Singleton<ResourceManager>.instance.GetPrefab("Exporter/Common/Effect/jiadu", false);
            mPrefabMap.Add((int)E_PREFAB_ID.E_SKILL_POISON, poison);

            //摩托车火焰
            var motoFireGo = Singleton<ResourceManager>.instance.GetPrefab("Exporter/Common/Effect/motoFire", false);
            mPrefabMap.Add((int)E_PREFAB_ID.E_MOTO_BURNING, motoFireGo);

            var titanDropGo = Singleton<ResourceManager>.instance.GetPrefab("Exporter/Common/Effect/taitandrop", false);
            mPrefabMap.Add((int)E_PREFAB_ID.E_TITAN_DROP, titanDropGo);


            // The texture goes into its own map with its own key space, so E_BROKENCAR and
            // E_EXPLOSION both being 0 does not collide.
            var carBrokenTex = Singleton<ResourceManager>.instance.GetTexture("Exporter/Common/Texture/carbroken");
            mTextureMap.Add((int)E_TEXTURE_ID.E_BROKENCAR, carBrokenTex);

            // PreCache reads prefabs through GetPrefab, so it has to run after the maps are
            // filled.
            PreCache();
        }

        void PreCache()
        {
            //对象池预加载 需要频繁隐藏显示的专用资源
            MonoSingleton<ObjectPool>.instance.Reserve(GetPrefab(E_PREFAB_ID.E_EXPLOSION), 5);
            // Only these two effects are pooled here; the others are kept as prefabs in the map.
            MonoSingleton<ObjectPool>.instance.Reserve(GetPrefab(E_PREFAB_ID.E_CAR_SPARKLE), 5);
        }

        public override void UnInit()
        {
            // Clearing drops only the map entries; the ObjectPool reservations made in PreCache
            // are not released here.
            mPrefabMap.Clear();
            mTextureMap.Clear();
            base.UnInit();
        }
    }
}
