/*
 * Drives the reload button. A click asks the host's weapon module to reload. A Weapon_Reload event
 * for the host's active weapon locks the button and runs a countdown of that weapon's reload
 * duration. If the countdown ends without the ammo count rising, Update re-sends the reload
 * command every half second, up to six times, before unlocking. An ammo rise seen in update 22019,
 * or any of updates 22014, 22018 and 22017, ends the countdown or resend wait at once. The static
 * canClick flag is the lock they all share.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji;
using Chiji.Game.Player;
using Chiji.Gameplay;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.Game.Weapon;

public class BattleReloadBtn: UIComponent
{
    /// <summary>
    /// With a 0.5-second pause and 6 resends, the button unlocks about 3.5 seconds after the
    /// countdown ends if the ammo never rises.
    /// </summary>
    const float ResendWaitTime = 0.5f;
    const int ResendCount = 6;

    enum EWidget
    {
        Btn,
        FillImage,
        CdText,
        FillBg
    }

    Image fillImage;
    Image fillBg;
    Text cdText;
    float curTime;
    float totalTime;

    bool isStartCountDown;
    bool isWaitingResend;

    /// <summary>
    /// The last ammo count seen for the active weapon. OnAmmoUpdate compares against it to tell a
    /// finished reload (count rising) from firing (count falling).
    /// </summary>
    int preAmmo;
    int curResendCount;

    public static bool canClick;

    protected override bool Init()
    {
        GameObjectInventory goInventory = GetComponent<GameObjectInventory>();
        cdText = goInventory.GetComponent<Text>((int)EWidget.CdText);
        fillImage = goInventory.GetComponent<Image>((int)EWidget.FillImage);
        fillBg = goInventory.GetComponent<Image>((int)EWidget.FillBg);
        GameObject btn = goInventory.Get((int)EWidget.Btn);
        UIEventListener.Get(btn).SetEvent(UIEventType.PointerClick, OnClick);
        // The fill starts hidden and the ammo baseline is taken here, so the first 22019 update
        // compares against a real count.
        StopCount();
        preAmmo = GetCurAmmo();
        canClick = true;
        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<int,int>(EventID.Weapon_Reload,OnWeaponReload);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22014].BubbleEventHandler += OnResetAmmo;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22018].BubbleEventHandler += OnResetAmmo;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22017].BubbleEventHandler += OnResetAmmo;

        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22019].BubbleEventHandler += OnAmmoUpdate;
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<int,int>(EventID.Weapon_Reload,OnWeaponReload);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22014].BubbleEventHandler -= OnResetAmmo;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22018].BubbleEventHandler -= OnResetAmmo;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22017].BubbleEventHandler -= OnResetAmmo;

        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22019].BubbleEventHandler -= OnAmmoUpdate;
        base.RemoveListener();
    }

    void OnClick(UIEvent obj)
    {
        // While locked, clicks are ignored, so no second reload is requested during the countdown
        // or the resend wait.
        if (!canClick) {
            return ;
        }
        CtiPlayerHandle player = CtiPlayerManager.instance.HostPlayer;
        if (player != null && player.playerEntity != null) {
            player.playerEntity.WeaponModule.Reload();
        }
    }

    void OnWeaponReload(int playerId, int weaponUid)
    {
        Chiji.cache.proxy_model.RemoteFightPlayerPM hostRPPM = null;
        // The lookup uses the host's id rather than playerId. Only the active slot's weapon uid is
        // compared with weaponUid, so reloads of other weapons or players do not lock the button.
        if(ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(CtiPlayerManager.instance.HostPlayerID, out hostRPPM)) 
        {
            Chiji.cache.proxy_model.WeaponPM wpm = null;
            if (hostRPPM.weaponSlot.TryGetValue (hostRPPM.activeWeaponSlot, out wpm) && wpm.uid == weaponUid) {
                canClick = false;
                StartCount();
            }
        }
    }

    void OnResetAmmo(ProxyModelUpdateEvent bubbleevent)
    {
        // These updates treat the ammo state as reset: the baseline is re-read, and any countdown
        // or resend wait is dropped.
        StopCount();
        preAmmo = GetCurAmmo();
        canClick = true;
        isWaitingResend = false;
    }

    void OnAmmoUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        int curAmmo = GetCurAmmo();
        // Only a rise counts as a finished reload. Going from 5 to 30 unlocks the button, while 30
        // to 29 from a shot just moves the baseline.
        if (curAmmo > preAmmo) {
            canClick = true;
            isWaitingResend = false;
            StopCount();
        }
        preAmmo = curAmmo;
    }

    int GetCurAmmo() {
        Chiji.cache.proxy_model.RemoteFightPlayerPM hostRPPM = null;
        if(ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(CtiPlayerManager.instance.HostPlayerID, out hostRPPM)) 
        {
            Chiji.cache.proxy_model.WeaponPM wpm = null;
            if (hostRPPM.weaponSlot.TryGetValue (hostRPPM.activeWeaponSlot, out wpm)) {
                return wpm.rest_ammo;
            }
        }
        // Returns 0 when the host's proxy model or its active-slot weapon is missing.
        return 0;
    }

    void StartCount()
    {
        isStartCountDown = true;
        // GetReloadTime returns 0 for a missing host or a weapon that is not a CtiBaseHotWeapon.
        // In that case the first Update with elapsed time goes straight into the resend wait.
        totalTime = GetReloadTime();
        curTime = totalTime;

        fillImage.SetEnableSafely(true);
        fillBg.SetEnableSafely(true);
    }

    void StopCount()
    {
        isStartCountDown = false;
        cdText.text = string.Empty;
        fillImage.SetEnableSafely(false);
        fillBg.SetEnableSafely(false);
    }

    float GetReloadTime()
    {
        CtiPlayerHandle player = CtiPlayerManager.instance.HostPlayer;
        if (player != null && player.playerEntity != null) {
            CtiWeaponModule CtiWeaponModule = player.playerEntity.WeaponModule as CtiWeaponModule;
            if (CtiWeaponModule != null) {
                CtiBaseHotWeapon currentWeapon = CtiWeaponModule.GetCurrentWeapon() as CtiBaseHotWeapon;
                if (currentWeapon != null) {
                    return (float)currentWeapon.WeaponData.mfReloadDuration;
                }
            }
        }
        return 0;
    }

    void Update()
    {
        if (isStartCountDown)
        {
            curTime -= Time.deltaTime;
            // When the countdown passes zero, the label shows 0 and the same curTime field is
            // reused as the resend timer.
            if (curTime < 0) {
                isStartCountDown = false;
                cdText.text = NumericStringManager.instance.GetNumber(0);
                fillImage.fillAmount = 0;

                isWaitingResend = true;
                curTime = ResendWaitTime;
                curResendCount = 0;
            }
            else {
                cdText.text = NumericStringManager.instance.GetNumber(Mathf.CeilToInt(curTime));
                fillImage.fillAmount = curTime/totalTime;
            }
        }
        if (isWaitingResend) {
            curTime -= Time.deltaTime;
            if (curTime < 0) {
                // Counts the expiries of the wait. The first six each send ReloadWeapon; the
                // seventh unlocks the button and hides the fill instead.
                curResendCount++;
                curTime = ResendWaitTime;
                if (curResendCount > ResendCount) {
                    isWaitingResend = false;
                    canClick = true;

                    StopCount();
                }
                else {
                    CtiCommoncmd.instance.ReloadWeapon();
                }

            }
        }
    }

    public override void Close ()
    {
        // canClick is static, so it is reset here to keep a closed button from leaving the lock
        // set for later instances.
        canClick = true;
        base.Close();
    }
}
