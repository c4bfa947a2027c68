/*
 * Defines an AK47 variant that reloads its whole magazine at once and implements primary fire. A
 * shot first needs an owner and at least one round, and an empty clip only delays the next attack.
 * A real shot plays the sound, muzzle flash and animation, takes one round, schedules the next
 * shot and sends a pooled client event to the owner. Local players also get kickback.
 */
using UnityEngine;

namespace Chiji.Game.Weapon
{
    public class CtiWeaponAk47 : CtiBaseHotWeapon
    {
        public CtiWeaponAk47()
            : base()
        {
        }
        protected override void Precache()
        {
            // This is set before base.Precache so that the base sees whole-magazine reloading.
            m_bReloadsSingly = false;
            base.Precache();
        }

        protected override void PrimaryAttack()
        {
            if (mOwner == null)
            {
                return;
            }
            // With an empty clip no round, sound, event or kickback happens, only the dry-fire
            // delay.
            if (m_iClip1 <= 0)
            {
                DryFire();
                return;
            }
            WeaponSound(CtiWeaponData.E_SOUND_TYPE.E_SHOOT);
            PlayMuzzleFlash();
            m_iClip1--;
            PlayWeaponPrimaryAttackAnim();
            // realGameTime is scaled by 0.001 before the offset is added. For example, 5000
            // becomes 5.0 + 0.1 = 5.1 as the next allowed primary attack. This fixed gap is
            // separate from the mfFireDuration sent in the event.
            m_flNextPrimaryAttack = CtiGameplayFramework.instance.realGameTime * 0.001f + 0.1f;

            Player.CtiAbstractPlayer controller = mOwner;
            if (controller != null)
            {
                // The event is taken from the shared pool and released right after ProcessEvent,
                // so it must not be kept beyond this block.
                Network.CtiClientEvent clientEvent = Singleton<SmartReferencePool>.instance.Fetch<Network.CtiClientEvent>(32, 4);
                clientEvent.eventID = 12;
                clientEvent.Set("weapon", this);
                clientEvent.Set("bulletnum", (int)1);
                clientEvent.Set("duration", mWeaponData.mfFireDuration);
                clientEvent.Set("muzzletime", (float)0.5);
                clientEvent.Set("openScope", controller.entityHandler.IsOpenScope);
                clientEvent.Set("gameTime", CtiGameplayFramework.instance.realGameTime);
                controller.ProcessEvent(clientEvent);
                clientEvent.Release();
            }
            if (mOwner is Player.CtiLocalPlayer)
            {
                KickBack();
            }

            // Uses the same scaling: the weapon counts as idle 10 units after this shot.
            SetWeaponIdleTime(CtiGameplayFramework.instance.realGameTime * 0.001f + 10.0f);
        }

        /// <summary>
        /// Both primary and secondary attacks are blocked for 0.15 after a dry fire.
        /// </summary>
        private void DryFire()
        {
            m_flNextPrimaryAttack = CtiGameplayFramework.instance.realGameTime * 0.001f + 0.15f;
            m_flNextSecondaryAttack = CtiGameplayFramework.instance.realGameTime * 0.001f + 0.15f;
        }
    }
}
