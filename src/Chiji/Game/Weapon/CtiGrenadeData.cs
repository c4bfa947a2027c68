/*
 * Holds grenade item data read from a flatbuffer record. Read copies the ids, asset paths,
 * localized text and physics tuning, and maps the numeric grenade type to E_TYPE. Precache puts
 * model and icon prefabs into a static table keyed by rid, reads bounce and explosion sound
 * settings, and reserves pooled explosion effects. The Spawn methods instantiate copies from that
 * table and return null until some instance with the same rid has precached. The icon getters
 * lazily cache the sprite from a prefab's SpriteRenderer. Until PrecacheSound runs, sound playback
 * uses the field initializers.
 */
using System.Collections.Generic;
using Google.FlatBuffers;
using io.dranonix.chiji.fbs;
using UnityEngine;
using SA.Common;
using Chiji.Sound;
using Chiji.Game.Data;

namespace Chiji.Game.Weapon
{
	public class CtiGrenadeData : ItemData
	{
        /// <summary>
        /// Known values start at 0, so count equals 2, the number of known types. The unknown value
        /// is -1.
        /// </summary>
        public enum E_TYPE
        { 
			E_UNKNOWN_GRENADE = -1, 
			E_FRAG_GRENADE, 
			E_FLASH_GRENADE,
			count, 
		}

        /// <summary>
        /// Read sets both this field and the base miRid from the same raw Rid. This field keys
        /// precacheTable and the backpack lookup used for ammo counts.
        /// </summary>
        public int rid;
        public E_TYPE grenadeT = E_TYPE.E_UNKNOWN_GRENADE; 
        public int maxOverlapCount; 

        public float weight;

		/// <summary>
		/// These defaults hold only until Read overwrites them with values from the raw record.
		/// </summary>
		public float mass = 10.0f;
		public float impluse = 100.0f;
		public float drag = 0.6f;
		public float angluarDrag = 0.05f;
		public float bounciness = 0.5f;
		public float lifeTime = 5.0f;

        public float staticFriction = 0.6f;
        public float dynamicFriction = 0.6f;

        /// <summary>
        /// Only PrecacheSound fills these by ref. The explosion pair is public because
        /// CtiFragGrenade reads it for its sound event.
        /// </summary>
        private float mfBounceMaxDistance = 50.0f;
        private float mfBounceVolume = 1.0f;
        public float mfExplosionMaxDistance = 50.0f;
        public float mfExplosionVolume = 1.0f;

        private Grenade mRawData;

		protected string prefabPath;
		protected string smallIconPath;
		protected string bigIconPath;
		protected string notifyIconPath;

		private bool init;

		/// <summary>
		/// Loaded prefab handles for one rid, shared by every data instance with that rid. The
		/// properties have setters only, so the prefabs can be reached only by spawning copies.
		/// </summary>
		protected class PrecacheContext
		{
			private Object m_modelPrefab;
			private Object m_smallIconPrefab;
			private Object m_bigIconPrefab;
			private Object m_notifyIconPrefab; 

			public Object modelPrefab
			{
				set
				{
					m_modelPrefab = value;
				}
			}

			public Object smallIconPrefab
			{
				set
				{
					m_smallIconPrefab = value;
				}
			}

			public Object bigIconPrefab
			{
				set
				{
					m_bigIconPrefab = value;
				}
			}

			public GameObject SpawnModel()
			{
				if (m_modelPrefab != null)
				{
					GameObject go = GameObject.Instantiate(m_modelPrefab) as GameObject;
					return go;
				}

				return null;
			}

			public GameObject SpawnSmallIcon()
			{
				if (m_smallIconPrefab!= null)
				{
					GameObject go = GameObject.Instantiate(m_smallIconPrefab) as GameObject;
					return go;
				}

				return null;
			}

			public GameObject SpawnBigIcon()
			{
				if (m_bigIconPrefab != null)
				{
					GameObject go = GameObject.Instantiate(m_bigIconPrefab) as GameObject;
					return go;
				}

				return null;
			}
		}

        protected UnityEngine.Sprite mBigIcon = null;
        protected UnityEngine.Sprite mSmallIcon = null;
        protected UnityEngine.Sprite mNotifyIcon = null;

        private UnityEngine.GameObject mPrefabExplode = null;
        private string msExplodeEfx; 

        /// <summary>
        /// Static across all instances and keyed by rid. The first instance to precache a rid fills
        /// its entry, and later instances reuse it.
        /// </summary>
        protected static Dictionary<int, PrecacheContext> precacheTable = new Dictionary<int, PrecacheContext>();

		public UnityEngine.Sprite GetBigIcon()
		{
			// If the prefab or its SpriteRenderer is missing, the field stays null and the next
			// call tries the load again.
			if (mBigIcon == null)
			{
				GameObject go = ResourceManager.instance.GetPrefab(bigIconPath, false);
				if (go != null)
				{
					var sr = go.GetComponent<SpriteRenderer>();
					if (sr != null)
					{
						mBigIcon = sr.sprite;
					}
				}
			}
			return mBigIcon;
        }

        public UnityEngine.Sprite GetSmallIcon()
        {
            if (mSmallIcon == null)
            {
                GameObject go = ResourceManager.instance.GetPrefab(smallIconPath, false);
                if (go != null)
                {
                    var sr = go.GetComponent<SpriteRenderer>();
                    if (sr != null)
                    {
                        mSmallIcon = sr.sprite;
                    }
                }
            }
            return mSmallIcon;
        }

        public UnityEngine.Sprite GetNotifyIcon()
        {
            if (mNotifyIcon == null)
            {
                GameObject go = ResourceManager.instance.GetPrefab(notifyIconPath, false);
                if (go != null)
                {
                    var sr = go.GetComponent<SpriteRenderer>();
                    if (sr != null)
                    {
                        mNotifyIcon = sr.sprite;
                    }
                }
            }
            return mNotifyIcon;
        }

        public UnityEngine.GameObject GetExplodePrefab()
        {
            // A null or empty effect path skips loading and returns null.
            if (mPrefabExplode == null && !string.IsNullOrEmpty(msExplodeEfx))
            {
                mPrefabExplode = ResourceManager.instance.GetPrefab(msExplodeEfx, false); 
            }

            return mPrefabExplode;
        }

		public override void Read(IFlatbufferObject fb)
		{
			mRawData = (Grenade)fb;

			miRid = mRawData.Rid;
			prefabPath = mRawData.Prefab;
			smallIconPath = mRawData.SmallIcon;
			bigIconPath = mRawData.BigIcon;
			notifyIconPath = mRawData.UseWeaponIcon; 

			msName = StaticDataManager.instance.GetLocalizationText(mRawData.Title);
			msDescription = StaticDataManager.instance.GetLocalizationText(mRawData.Overview);
			

			maxOverlapCount = mRawData.Overlap;	
			
			mass = mRawData.Mass;
			impluse = mRawData.Impluse;
			drag = mRawData.Drag;
			angluarDrag = mRawData.AngularDrag;
			bounciness = mRawData.Bounciness;
			lifeTime = mRawData.LifeTime;

			weight = mRawData.Weight;
            rid = mRawData.Rid;

            staticFriction = mRawData.StaticFriction;
            dynamicFriction = mRawData.DynamicFriction;

            msExplodeEfx = mRawData.ExplodeEfx; 

            // Example: GrenadeType 11 gives E_FRAG_GRENADE, 12 gives E_FLASH_GRENADE, and any
            // other value, such as 0, gives E_UNKNOWN_GRENADE.
            if (mRawData.GrenadeType == 11)
                grenadeT = E_TYPE.E_FRAG_GRENADE;
            else if (mRawData.GrenadeType == 12)
                grenadeT = E_TYPE.E_FLASH_GRENADE; 
            else
                grenadeT = E_TYPE.E_UNKNOWN_GRENADE; 
		}

        public void Precache()
        {
			// cache the grenade model: big/small icon, weapon model: 
			if (!init)
			{
				// The flag is per instance. Each instance still loads its sounds and reserves its
				// effects once, but the shared table gains an entry only for an unseen rid.
				init = true;

				// Dictionary.Add throws on a duplicate key, so the entry is created only when the
				// rid is new.
				if (!precacheTable.ContainsKey(rid))
				{
					PrecacheContext context = new PrecacheContext();
					context.smallIconPrefab = GetSmallIconPrefab(); 
					context.bigIconPrefab = GetBigIconPrefab(); 
					context.modelPrefab = GetPrefab();

					precacheTable.Add(rid, context);
				}
				PrecacheSound();

                // Called for its side effect of filling mPrefabExplode. Three pooled copies are
                // reserved only if that load succeeded.
                GetExplodePrefab(); 
                if (mPrefabExplode != null)
                {
                    ObjectPool.instance.Reserve(mPrefabExplode, 3); 
                }
			}
        }

		private Object GetSmallIconPrefab()
		{
			// Returns the loaded asset content, or null when the asset or its content is absent. A
			// stored null later makes SpawnSmallIcon return null.
			Resource_t item = ResourceManager.instance.GetAsset(smallIconPath, typeof(GameObject), eResourceType.E_Prefab, false, false);
			if (item != null && item.m_content != null)
			{
				return item.m_content;
			}

			return null;
		}

		private Object GetBigIconPrefab()
		{
			Resource_t item = ResourceManager.instance.GetAsset(bigIconPath, typeof(GameObject), eResourceType.E_Prefab, false, false);
			if (item != null && item.m_content != null)
			{
				return item.m_content;
			}

			return null;
		}

		private Object GetPrefab()
		{
			Resource_t item = ResourceManager.instance.GetAsset(prefabPath, typeof(GameObject), eResourceType.E_Prefab, false, false);
			if (item != null && item.m_content != null)
			{
				return item.m_content;
			}

			return null;
		}

		public GameObject SpawnModel()
		{
			PrecacheContext precacheContext = null;

			// Returns null when no instance with this rid has run Precache yet.
			if (precacheTable.TryGetValue(rid, out precacheContext))
				return precacheContext.SpawnModel();

			return null;
		}

		public GameObject SpawnSmallIcon()
		{
			PrecacheContext precacheContext = null;

			if (precacheTable.TryGetValue(rid, out precacheContext))
				return precacheContext.SpawnSmallIcon();

			return null;
		}

		public GameObject SpawnBigIcon()
		{
			PrecacheContext precacheContext = null;

			if (precacheTable.TryGetValue(rid, out precacheContext))
				return precacheContext.SpawnBigIcon();

			return null;
		}

        private void PrecacheSound()
        {
            // cache the grenade sound: bounce, explode: 
            // 190011 - bounce, 190012 - fragExplode, ... 
            AudioClip bouceSE = BattleSoundClipPreload.instance.GetAudioClip(190011); 
            AudioClip ExplodeSE = BattleSoundClipPreload.instance.GetAudioClip(190012);

            // precache the sound source info: maxDistance, volume...

            BattleSoundClipPreload.instance.GetSoundInfo(190011, ref mfBounceVolume, ref mfBounceMaxDistance);
            // The ref arguments let GetSoundInfo overwrite the defaults. Volume comes before
            // distance in the call.
            BattleSoundClipPreload.instance.GetSoundInfo(190012, ref mfExplosionVolume, ref mfExplosionMaxDistance); 

        }

        public void PlayExplodeSE(Transform parent)
        {
            AudioClip ExplodeSE = BattleSoundClipPreload.instance.GetAudioClip(190012);
            if (ExplodeSE != null)
            {
                // Plays on the given transform at the precached volume, then limits the 3D range.
                // A null clip or a null sound handle means nothing is played or capped.
                var sound = SoundManager.instance.PlaySoundEx(ExplodeSE, mfExplosionVolume, false, false, parent);

                if (sound != null)
                {
                    sound.Set3DMaxDistance(mfExplosionMaxDistance);
                }
            }
        }

        public void PlayBounceSE(Transform parent)
        {
            AudioClip BounceSE = BattleSoundClipPreload.instance.GetAudioClip(190011);
            if (BounceSE != null)
            {
                var sound = SoundManager.instance.PlaySoundEx(BounceSE, mfBounceVolume, false, false, parent);
                if (sound != null)
                {
                    sound.Set3DMaxDistance(mfBounceMaxDistance);
                }
            }
        }

		public override void ResetLocalize()
		{
			// Reads the title and overview through localization again, so the name and description
			// follow a language change.
			msName = StaticDataManager.instance.GetLocalizationText(mRawData.Title);
			msDescription = StaticDataManager.instance.GetLocalizationText(mRawData.Overview);
            base.ResetLocalize(); 
		}

    }
}
