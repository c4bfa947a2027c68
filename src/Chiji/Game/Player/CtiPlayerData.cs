/*
 * Supplies the player's movement speeds, muzzle and camera offsets, character height and ammo
 * counts. Each speed and each muzzle height is read once from the battle configuration, divided by
 * 1000, stored as a CtiCryptValue and then reused. The camera heights are read once from the
 * static fight-scene config. Speed getters scale the stored base by the speed rate. The offset
 * getters choose among stand, crouch and grovel values from the owning player's current state. The
 * overriding setters for speeds and offsets discard what is assigned, while characterHeight stores
 * it.
 */
using Chiji.Game.Entity;
using Chiji.Game.Player;
using io.dranonix.chiji_protocol;
using Chiji.cache.proxy_model;
using Chiji.Game.Data;
using Chiji.Game.Weapon;
using Chiji.Util;
using UnityEngine;

namespace Chiji.Game.Player
{
    public class CtiPlayerData : CtiAbstractEntityDataSheet
    {
        public CtiPlayerData(IEntity masterEntity)
            : base(masterEntity)
        {
        }

        /// <summary>
        /// Loads the walk speed on first read. Config values are in thousandths, so 6000 becomes
        /// 6.0; with a speed rate of 0.2 the result is 6.0 × 1.2 = 7.2. Later reads skip the config
        /// and reuse the stored value, so a config change after the first read is not seen.
        /// </summary>
        public override float baseWalkVelocity
        {
            get
            {
                if (!m_baseWalkVelocity_cached)
                {
                    m_baseWalkVelocity_cached = true;
                    m_baseWalkVelocity = (CtiCryptValue)(Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().battleConf.CWalkSpeed / 1000.0f);
                }
                return (float)m_baseWalkVelocity * (1 + (float)m_speedRate);
            }

            // Writes are discarded; the value comes only from the configuration.
            set
            {
            }
        }

        /// <summary>
        /// Same caching and speed-rate scaling as baseWalkVelocity, using the run speed setting.
        /// </summary>
        public override float baseRunVelocity
        {
            get
            {
                if (!m_baseRunVelocity_cached)
                {
                    m_baseRunVelocity_cached = true;
                    m_baseRunVelocity = (CtiCryptValue)(Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().battleConf.CRunSpeed / 1000.0f);
                }
                return (float)m_baseRunVelocity * (1 + (float)m_speedRate);
            }

            set
            {
            }
        }

        /// <summary>
        /// Same pattern, using the sprint speed setting.
        /// </summary>
        public override float baseSprintVelocity
        {
            get
            {
                if (!m_baseSprintVelocity_cached)
                {
                    m_baseSprintVelocity_cached = true;
                    m_baseSprintVelocity = (CtiCryptValue)(Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().battleConf.CSprintSpeed / 1000.0f);
                }
                return (float)m_baseSprintVelocity * (1 + (float)m_speedRate);
            }

            set
            {
            }
        }

        /// <summary>
        /// Same pattern, using the crouch speed setting.
        /// </summary>
        public override float baseCrouchVelocity
        {
            get
            {
                if (!m_baseCrouchVelocity_cached)
                {
                    m_baseCrouchVelocity_cached = true;
                    m_baseCrouchVelocity = (CtiCryptValue)(Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().battleConf.CCrouchSpeed / 1000.0f);
                }
                return (float)m_baseCrouchVelocity * (1 + (float)m_speedRate);
            }

            set
            {
            }
        }

        /// <summary>
        /// Same pattern, using the grovel speed setting.
        /// </summary>
        public override float baseGrovelVelocity
        {
            get
            {
                if (!m_baseGrovelVelocity_cached)
                {
                    m_baseGrovelVelocity_cached = true;
                    m_baseGrovelVelocity = (CtiCryptValue)(Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().battleConf.CGrovelSpeed / 1000.0f);
                }
                return (float)m_baseGrovelVelocity * (1 + (float)m_speedRate);
            }

            set
            {
            }
        }

        /// <summary>
        /// Same pattern, using the victim move speed setting; it is also scaled by the speed rate.
        /// </summary>
        public override float baseVictimVelocity
        {
            get
            {
                if (!m_baseVictimVelocity_cached)
                {
                    m_baseVictimVelocity_cached = true;
                    m_baseVictimVelocity = (CtiCryptValue)(Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().battleConf.CVictimMoveSpeed / 1000.0f);
                }
                return (float)m_baseVictimVelocity * (1 + (float)m_speedRate);
            }

            set
            {
            }
        }
        

        /// <summary>
        /// All three posture vectors are built together on the first read, and each has only a
        /// vertical component. For example, a configured stand height of 1500 gives (0, 1.5, 0).
        /// </summary>
        public override Vector3 muzzleOffset
        {
            get
            {
                if (!m_muzzleOffset_cached)
                {
                    m_muzzleOffset_cached = true;
                    m_muzzleStandOffset = new CtiCryptValue[] { (CtiCryptValue)0.0f, (CtiCryptValue)(Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().battleConf.CShootStandHeight / 1000.0f), (CtiCryptValue)0.0f };
                    m_muzzleCrouchOffset = new CtiCryptValue[] { (CtiCryptValue)0.0f, (CtiCryptValue)(Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().battleConf.CShootCrouchHeight / 1000.0f), (CtiCryptValue)0.0f };
                    m_muzzleGrovelOffset = new CtiCryptValue[] { (CtiCryptValue)0.0f, (CtiCryptValue)(Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().battleConf.CShootGrovelHeight / 1000.0f), (CtiCryptValue)0.0f };
                }

                // A master that is not a player, or a player in any state other than stand, crouch
                // or grovel, falls back to the standing offset.
                CtiAbstractPlayer player = m_master as CtiAbstractPlayer;
                if (player != null)
                {
                    switch (player.playerState)
                    {
                        case EPlayerState.E_PLAYER_ST_STAND:
                            return ToVector3(m_muzzleStandOffset);
                        case EPlayerState.E_PLAYER_ST_CROUCH:
                            return ToVector3(m_muzzleCrouchOffset);
                        case EPlayerState.E_PLAYER_ST_GROVEL:
                            return ToVector3(m_muzzleGrovelOffset);
                    }
                }

                return ToVector3(m_muzzleStandOffset);
            }

            set
            {
            }
        }

        /// <summary>
        /// Expects at least three values, in x, y, z order.
        /// </summary>
        private static Vector3 ToVector3(CtiCryptValue[] values)
        {
            return new Vector3((float)values[0], (float)values[1], (float)values[2]);
        }

        /// <summary>
        /// Camera heights come from static data and are used as given, without the division by 1000
        /// that the muzzle heights get.
        /// </summary>
        public override Vector3 cameraOffset
        {
            get
            {
                if (!m_cameraOffset_cached)
                {
                    m_cameraOffset_cached = true;
                    m_cameraStandOffset = new Vector3(0.0f, Singleton<StaticDataManager>.instance.GetFightSceneConfig().PlayerInitData.Value.CameraStandHeight, 0.0f);
                    m_cameraCrouchOffset = new Vector3(0.0f, Singleton<StaticDataManager>.instance.GetFightSceneConfig().PlayerInitData.Value.CameraCrouchHeight, 0.0f);
                    m_cameraGrovelOffset = new Vector3(0.0f, Singleton<StaticDataManager>.instance.GetFightSceneConfig().PlayerInitData.Value.CameraGrovelHeight, 0.0f);
                }
                
                CtiAbstractPlayer player = m_master as CtiAbstractPlayer;
                if (player != null)
                {
                    switch (player.playerState)
                    {
                        case EPlayerState.E_PLAYER_ST_STAND:
                            return m_cameraStandOffset;
                        case EPlayerState.E_PLAYER_ST_CROUCH:
                            return m_cameraCrouchOffset;
                        case EPlayerState.E_PLAYER_ST_GROVEL:
                            return m_cameraGrovelOffset;
                    }
                }

                return m_cameraStandOffset;
            }
            set
            {
            }
        }

        /// <summary>
        /// The only value in this class that is stored when written; it starts at 2.0.
        /// </summary>
        public override float characterHeight
        {
            get
            {
                return (float)m_characterHeight;
            }
            set
            {
                m_characterHeight = (CtiCryptValue)value;
            }
        }

        /// <summary>
        /// In Titan mode, every bullet type reports a fixed count of 100. Otherwise, the bullet
        /// type indexes a table of item ids, and the method returns the backpack count of that
        /// item, or 0 when the backpack does not have it.
        /// </summary>
        public override int GetAmmoCount(BulletType bulletType)
        {
            if (CtiUtility.IsTitanMode())
            {
                return 100;
            }

            int itemId = Singleton<ItemDataManager>.instance.mBulletType2Rid[(int)bulletType];
            ItemPM item = null;
            if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM().backpack.items.TryGetValue(itemId, out item))
            {
                return item.count;
            }

            return 0;
        }

        /// <summary>
        /// Each flag records whether the value next to it has been loaded from the configuration.
        /// </summary>
        bool m_baseWalkVelocity_cached = false;
        private CtiCryptValue m_baseWalkVelocity = (CtiCryptValue)6.0f;
        bool m_baseRunVelocity_cached = false;
        private CtiCryptValue m_baseRunVelocity = (CtiCryptValue)6.0f;
        bool m_baseSprintVelocity_cached = false;
        private CtiCryptValue m_baseSprintVelocity = (CtiCryptValue)6.0f;
        bool m_baseCrouchVelocity_cached = false;
        private CtiCryptValue m_baseCrouchVelocity = (CtiCryptValue)2.5f;
        bool m_baseGrovelVelocity_cached = false;
        private CtiCryptValue m_baseGrovelVelocity = (CtiCryptValue)1.5f;
        bool m_baseVictimVelocity_cached = false;
        private CtiCryptValue m_baseVictimVelocity;

        bool m_muzzleOffset_cached = false;
        private CtiCryptValue[] m_muzzleStandOffset;
        private CtiCryptValue[] m_muzzleCrouchOffset;
        private CtiCryptValue[] m_muzzleGrovelOffset;

        /// <summary>
        /// The camera offsets are kept as plain Vector3 values, unlike the muzzle offsets.
        /// </summary>
        bool m_cameraOffset_cached = false;
        private UnityEngine.Vector3 m_cameraStandOffset;
        private UnityEngine.Vector3 m_cameraCrouchOffset;
        private UnityEngine.Vector3 m_cameraGrovelOffset;
        private CtiCryptValue m_characterHeight = (CtiCryptValue)2.0f;
    }
}
