/*
 * Drives the host player's skill button, which shows the skill icon, a cooldown mask with a
 * whole-second countdown, and a bar for the skill's buff duration. Init reads the host's skill
 * from its skill module, keeps the skill's effect ids and its cooldown in seconds, then restores
 * any buff and cooldown already running from the proxy models. Later, a cast event from the host
 * starts the cooldown, and a proxy-model buff update for the host starts the buff bar when a
 * matching non-instant buff is attached. UpdateFloat counts both timers down, rewrites the text
 * once per second and redraws the fills at most every 0.1 s.
 */
namespace Chiji
{
    using Chiji.cache.proxy_model;
    using Chiji.Game.Data;
    using Chiji.Game.Player;
    using Chiji.Gameplay.UI;
    using Chiji.Gameplay.Utilities;
    using Chiji.Network;
    using Chiji.Util;
    using DG.Tweening;
    using Io.Dranonix.ChijiProtocol.Pb;
    using io.dranonix.chiji.fbs;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class BattleSkillBtn : UIComponent, IUpdatable
    {
        /// <summary>
        /// Minimum number of seconds between two redraws of the fill images in UpdateFloat.
        /// </summary>
        private const float UpdateInterval = 0.1f;
        private UnityEngine.UI.Image iconImage;
        private UnityEngine.UI.Image cdMaskImage;
        private UnityEngine.UI.Image durationImage;
        private UnityEngine.UI.Text cdText;
        /// <summary>
        /// The cooldown and buff times below are in seconds, converted from the millisecond values
        /// of the static data and proxy models.
        /// </summary>
        private float cdLeftTime;
        private float cdTotalTime;
        private float buffLeftTime;
        private float buffTotalTime;
        private int skillId;
        private bool isCooling;
        private bool isBuffStart;
        /// <summary>
        /// True only when Init found the host's skill; OnClick does nothing while it is false.
        /// </summary>
        private bool isValid;
        /// <summary>
        /// Last whole second written to cdText, so the text is rebuilt only when the rounded value
        /// changes.
        /// </summary>
        private int preSec;
        /// <summary>
        /// Effect ids of the host's skill; a buff counts as this skill's buff only if its id is in
        /// this list.
        /// </summary>
        private List<int> buffIdList = new List<int>();
        /// <summary>
        /// Countdown to the next fill redraw; both Start methods reset it to 0 so the next update
        /// redraws at once.
        /// </summary>
        private float updateTime;

        private enum EWidget
        {
            Icon,
            CdMask,
            CdText,
            DurationImage
        }

        protected override bool Init()
        {
            var gOInventory = GetComponent<GameObjectInventory>();
            this.iconImage = gOInventory.GetComponent<UnityEngine.UI.Image>((int)EWidget.Icon, false);
            this.cdMaskImage = gOInventory.GetComponent<UnityEngine.UI.Image>((int)EWidget.CdMask, false);
            this.durationImage = gOInventory.GetComponent<UnityEngine.UI.Image>((int)EWidget.DurationImage, false);
            cdText = gOInventory.GetComponent<UnityEngine.UI.Text>((int)EWidget.CdText, false);
            UIEventListener.Get(gameObject).SetEvent(UIEventType.PointerClick, OnClick);
            if (CtiUtility.IsHostPlayerValid())
            {
                var skillModule = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.skillModule;
                skillId = skillModule.GetSkillID();
                var skillBase = skillModule.getSkill(skillId);
                if (skillBase != null)
                {
                    iconImage.sprite = UISpriteUtility.GetSprite(skillBase.Data.Icon);
                    for (int i = 0; i < skillBase.Data.EffectsLength; ++i)
                    {
                        buffIdList.Add(skillBase.Data.Effects(i));
                    }
                    // Cd is in milliseconds, so 15000 gives 15 s. If the skill is not found, this
                    // stays 0 and a cast starts a cooldown that ends on the next update.
                    cdTotalTime = skillBase.Data.Cd / 1000f;
                    isValid = true;
                }
            }
            // Resets both displays first, so InitRec starts from an empty state.
            StopCdCount();
            StopBuffCount();
            InitRec();
            return base.Init();
        }

        protected override void RegisterListener()
        {
            // Host cast events start the cooldown. The proxy-model handler subscribed on the next
            // line drives the buff bar.
            Singleton<EventManager>.instance.RegisterListener<int, int>(EventID.Actor_CastSkill, OnCastSkill);
            (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22036]).BubbleEventHandler += OnRemotePlayerBuffChanged;
            base.RegisterListener();
        }

        protected override void RemoveListener()
        {
            Singleton<EventManager>.instance.RemoveListener<int, int>(EventID.Actor_CastSkill, OnCastSkill);
            (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22036]).BubbleEventHandler -= OnRemotePlayerBuffChanged;
            base.RemoveListener();
        }

        /// <summary>
        /// The skillId argument is not compared with the field, so any cast by the host restarts
        /// the full cdTotalTime cooldown.
        /// </summary>
        private void OnCastSkill(int playerId, int skillId)
        {
            if (playerId == Singleton<CtiPlayerManager>.instance.HostPlayerID)
            {
                StartCdCount(cdTotalTime);
            }
        }

        private void OnRemotePlayerBuffChanged(ProxyModelUpdateEvent bubbleevent)
        {
            // The first entry of curs is used as the player id, and only updates for the host go
            // on.
            int curID = bubbleevent.curs[0];
            if (curID != Singleton<CtiPlayerManager>.instance.HostPlayerID)
            {
                return;
            }
            RemoteFightPlayerPM remoteFightPlayerPM = null;
            if ((Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(curID, out remoteFightPlayerPM)) && (remoteFightPlayerPM != null))
            {
                // A non-zero value marks an added buff. The loop stops at the first added buff
                // that belongs to this skill, even when that buff is instant.
                foreach (var pair in remoteFightPlayerPM.attachedBuffEffects)
                {
                    int buffId = pair.Key;
                    bool isAdd = pair.Value != 0;
                    if (isAdd && buffIdList.Contains(buffId))
                    {
                        // The bar length comes from the duration of the carried skill in
                        // milliseconds, not from the buff. For example, 8000 gives an 8 s bar.
                        var skillData = Singleton<StaticDataManager>.instance.getSkill(remoteFightPlayerPM.carriedSkillRId);
                        var buffData = Singleton<StaticDataManager>.instance.GetBuffWrapInfo(buffId);
                        if (!buffData.Instant.ToBool())
                        {
                            StartBuffCount(skillData.Duration / 1000f);
                        }
                        break;
                    }
                }
            }
        }

        private void InitRec()
        {
            RemoteFightPlayerPM remoteFightPlayerPM = null;
            if ((Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(
                Singleton<CtiPlayerManager>.instance.HostPlayerID, out remoteFightPlayerPM)) && (remoteFightPlayerPM != null))
            {
                // Restores a buff already in progress. A remaining time of 0 starts a count that
                // stops on the next update.
                StartBuffCount(remoteFightPlayerPM.castSkill_RemainTime / 1000f);
            }

            // Restores the cooldown left on the server. cdTotalTime keeps the full skill cooldown,
            // so 4500 ms left of a 15 s cooldown draws the mask at 4.5/15 = 0.3.
            StartCdCount(Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM().skillCooldown / 1000f);
        }

        private void OnClick(UIEvent e)
        {
            if (!CtiUtility.IsHostPlayerValid() || !isValid)
            {
                return;
            }

            // Clicks during cooldown are ignored. The cooldown itself starts from the cast event,
            // not from this click.
            if (!isCooling)
            {
                Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.skillModule.UseSkill(skillId);
            }
        }

        public void UpdateFloat(float deltaTime)
        {
            if (isCooling)
            {
                cdLeftTime -= deltaTime;
                // Rounding up means 2.3 s shows 3 until the time drops to 2.0.
                int seconds = Mathf.CeilToInt(cdLeftTime);
                if (seconds != preSec)
                {
                    preSec = seconds;
                    cdText.text = Singleton<NumericStringManager>.instance.GetNumber(seconds);
                }
                if (cdLeftTime < 0)
                {
                    StopCdCount();
                }
            }
            if (isBuffStart)
            {
                buffLeftTime -= deltaTime;
                if (buffLeftTime < 0)
                {
                    StopBuffCount();
                }
            }

            updateTime -= deltaTime;
            // Fills are redrawn only while a timer runs, and at most every UpdateInterval. Adding
            // the interval, rather than setting it, keeps the steady rhythm.
            if ((isCooling || isBuffStart) && updateTime < 0)
            {
                updateTime += UpdateInterval;
                // The divisor is at least 1, so 6 s left of 12 fills 0.5, while a 0.5 s total
                // starts at 0.5 instead of full.
                cdMaskImage.SetFillAmountSafely(cdLeftTime / Mathf.Max(1, cdTotalTime));
                durationImage.SetFillAmountSafely(buffLeftTime / Mathf.Max(1, buffTotalTime));
            }
        }

        private void StartBuffCount(float time)
        {
            isBuffStart = true;
            // Left and total start equal, so the bar starts full for durations of at least 1 s.
            buffLeftTime = time;
            buffTotalTime = time;
            updateTime = 0;
        }

        private void StopBuffCount()
        {
            isBuffStart = false;
            durationImage.SetFillAmountSafely(0f);
        }

        private void StartCdCount(float time)
        {
            isCooling = true;
            // cdTotalTime is not changed here, so a partly restored cooldown is drawn as a
            // fraction of the full skill cooldown.
            cdLeftTime = time;
            updateTime = 0f;
        }

        private void StopCdCount()
        {
            isCooling = false;
            cdText.text = string.Empty;
            cdMaskImage.SetFillAmountSafely(0f);
        }
    }
}
