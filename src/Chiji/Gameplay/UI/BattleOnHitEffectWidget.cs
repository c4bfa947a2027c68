/*
 * Plays a fading hit indicator, rotated toward the attacker, when the local player or its spawned
 * titan is hit. OnReceiveHit keeps only the proxy-model hit events aimed at the host and sets the
 * indicator's rotation. PlayEfx then restarts a one-second fade on the image.
 */
using UnityEngine;
using Chiji.Gameplay.UI;
using DG.Tweening;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Player;
using Chiji.Util;

namespace Chiji.Gameplay.UI
{
    public class BattleOnHitEffectWidget : UIComponent
    {
        /// <summary>
        /// Rotated to face the hit direction; the child image turns with it.
        /// </summary>
        RectTransform mHitEffectTrm;
        Chiji.UI.UIImage mHitEffectImg;

        private Tweener mHitTweener;

        protected override bool Init()
        {
            mHitEffectTrm = gameObject.GetComponent<RectTransform>();
            // Hidden until the first hit.
            mHitEffectImg = gameObject.FindChild("Image").GetComponent<Chiji.UI.UIImage>();
            mHitEffectImg.gameObject.SetActiveSafely(false);

            return base.Init();
        }

        protected override void RegisterListener()
        {
            // Handler slot 22075 delivers HitDTO updates; RemoveListener must unsubscribe the same
            // delegate.
            Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22075].BubbleEventHandler += this.OnReceiveHit;
        }

        protected override void RemoveListener()
        {
            Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22075].BubbleEventHandler -= this.OnReceiveHit;
        }

        private void OnReceiveHit(Chiji.Network.ProxyModelUpdateEvent e)
        {
            HitDTO hitinfo = (HitDTO)e.updateObj;

            int tgtuid = hitinfo.Target;
            CtiPlayerHandle hostplayer = CtiPlayerManager.instance.HostPlayer;
            Chiji.cache.proxy_model.FightScenePM fightscenepm = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();

            Chiji.cache.proxy_model.RemoteFightPlayerPM hostremoteplayerpm = null;
            if (fightscenepm.remotePlayers.TryGetValue(CtiPlayerManager.instance.HostPlayerID, out hostremoteplayerpm))
            {
                // A target counts if it is the host's uid, or the uid of its spawnTitan when one
                // exists.
                bool isvalidtarget = (tgtuid == hostremoteplayerpm.uid);
                if (!isvalidtarget)
                {
                    if (hostremoteplayerpm.spawnTitan != null)
                    {
                        isvalidtarget = (tgtuid == hostremoteplayerpm.spawnTitan.uid);
                    }
                }
                if (isvalidtarget)
                {                    
                    // When c_client_trusted is false, the WarnDir angle from the event is used as
                    // is; otherwise the angle is computed locally.
                    if (!Chiji.Network.CtiAsyncClient.c_client_trusted)
                    {                        
                        int warndir = hitinfo.WarnDir;
                        mHitEffectTrm.rotation = Quaternion.Euler(0, 0, warndir);
                    }
                    else
                    {
                        Transform tgttrans = hostplayer.playerEntity.cachedTrans;
                        // An active titan replaces the host's transform as the reference for the
                        // angle.
                        if (hostremoteplayerpm.spawnTitan != null && hostremoteplayerpm.spawnTitan.isActive)
                        {
                            CtiPlayerHandle titan = CtiPlayerManager.instance.GetPlayer(hostremoteplayerpm.spawnTitan.uid);
                            if (titan != null)
                            {
                                tgttrans = titan.playerEntity.cachedTrans;
                            }
                        }
                        CtiPlayerHandle attacker = CtiPlayerManager.instance.GetPlayer(hitinfo.Attack);
                        // If no attacker is found, the rotation keeps its previous value but the
                        // effect still plays.
                        if (attacker != null)
                        {
                            // The angle goes from the target's forward to the direction of the
                            // attacker, with the target's right axis passed to CalculateAngle as
                            // the reference.
                            Vector3 dir = (attacker.playerEntity.cachedTrans.position - tgttrans.position).normalized;
                            Vector3 tgtdir = tgttrans.forward;
                            mHitEffectTrm.rotation = Quaternion.Euler(0, 0, CtiUtility.CalculateAngle(tgtdir, dir, tgttrans.right));
                        }
                    }
                    this.PlayEfx();
                }

            }
        }

        private void PlayEfx()
        {
            // Killing the running tween lets a new hit restart the fade from full opacity.
            if (mHitTweener != null)
            {
                mHitTweener.Kill();
            }

            mHitEffectImg.gameObject.SetActiveSafely(true);
            mHitEffectImg.color = Color.white;
            // Fades alpha from 1 to 0 over 1 second with InSine easing, then hides the image.
            mHitTweener = mHitEffectImg.DOFade(0, 1).SetEase(Ease.InSine).OnComplete(this.OnCompleteFade);
        }

        private void OnCompleteFade()
        {
            mHitEffectImg.gameObject.SetActiveSafely(false);
        }
    }
}
