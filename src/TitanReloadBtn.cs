/*
 * Drives the titan reload button and its cooldown overlay. A click calls Reload on the host
 * titan's weapon module. The Weapon_Reload event for that titan then locks the button through the
 * static canClick flag and starts a countdown from the current titan hot weapon's reload duration.
 * When the countdown runs out, a resend phase calls ReloadWeapon every ResendWaitTime seconds
 * until one of three things happens: ammo rises through the 22126 handler, the 22128 reset
 * arrives, or the resend limit is passed. Any of these stops both phases and unlocks the button.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.cache.proxy_model;
using Chiji.Network;
using Chiji.Game.Player;
using Chiji.Game.Weapon;
using Chiji.Gameplay.Utilities;

public class TitanReloadBtn : UIComponent
{
    /// <summary>
    /// Seconds between ReloadWeapon resends after the countdown.
    /// </summary>
    const float ResendWaitTime = 0.5f;
    /// <summary>
    /// curResendCount must exceed this value, so 6 resends are sent and the 7th expiry unlocks the
    /// button, about 3.5 s after the countdown ends.
    /// </summary>
    const int ResendCount = 6;

    Image fillImage;
    Image fillBg;
    Text cdText;
    float curTime;
    float totalTime;
    bool isStartCountDown;
    bool isWaitingResend;

    /// <summary>
    /// Last seen ammo of the active weapon; OnAmmoUpdate compares against it to detect a finished
    /// reload.
    /// </summary>
    int preAmmo;

    int curResendCount;

    enum EWidget
    {
        Btn,
        FillImage,
        CdText,
        FillBg,
    }

    /// <summary>
    /// Being static, the lock is shared by every TitanReloadBtn instance. Init, Close, a reset, an
    /// ammo rise and the resend limit all set it back to true.
    /// </summary>
    public static bool canClick;

    protected override bool Init()
    {
        var inventory = GetComponent<GameObjectInventory>();
        cdText = inventory.GetComponent<Text>((int)EWidget.CdText);
        fillImage = inventory.GetComponent<Image>((int)EWidget.FillImage);
        fillBg = inventory.GetComponent<Image>((int)EWidget.FillBg);
        GameObject btn = inventory.Get((int)EWidget.Btn);

        UIEventListener.Get(btn).SetEvent(UIEventType.PointerClick, OnClick);
        // Hides the overlay and clears the text so the button starts idle.
        StopCount();
        preAmmo = GetCurAmmo();
        canClick = true;
        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<int, int>(EventID.Weapon_Reload, OnWeaponReload);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22128].BubbleEventHandler += OnResetAmmo;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22126].BubbleEventHandler += OnAmmoUpdate;
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<int, int>(EventID.Weapon_Reload, OnWeaponReload);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22128].BubbleEventHandler -= OnResetAmmo;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22126].BubbleEventHandler -= OnAmmoUpdate;
        base.RemoveListener();
    }

    void OnClick(UIEvent obj)
    {
        if (!canClick)
            return;
        RemoteFightPlayerPM playerPM;
        // The titan is resolved through the host's remote player model. If that entry, the titan
        // handle or its entity is missing, the click does nothing.
        if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(CtiPlayerManager.instance.HostPlayerID, out playerPM))
        {
            CtiPlayerHandle titanPlayer = CtiPlayerManager.instance.GetPlayer(playerPM.spawnTitan.uid);
            if (titanPlayer != null && titanPlayer.playerEntity != null)
            {
                titanPlayer.playerEntity.WeaponModule.Reload();
            }
        }
    }

    void OnWeaponReload(int playerId, int weaponUid)
    {
        RemoteFightPlayerPM playerPM;
        FightVehiclePM titanPM;
        if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(CtiPlayerManager.instance.HostPlayerID, out playerPM))
        {
            if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().vehicles.TryGetValue(playerPM.spawnTitan.uid, out titanPM))
            {
                // Only a reload reported for the host's own titan vehicle starts the countdown;
                // playerId is compared with the vehicle model's uid.
                if (playerId == titanPM.uid)
                {
                    canClick = false;
                    StartCount();
                }
            }
        }
    }

    void OnResetAmmo(ProxyModelUpdateEvent bubbleevent)
    {
        // A reset clears every phase: the overlay goes off, the ammo baseline is re-read, the
        // button unlocks and resends stop.
        StopCount();
        preAmmo = GetCurAmmo();
        canClick = true;
        isWaitingResend = false;
    }

    void OnAmmoUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        int curAmmo = GetCurAmmo();
        // A rise in ammo, for example 0 to 30, means the reload landed, so the button unlocks and
        // both phases stop. A drop from firing only moves the baseline.
        if (curAmmo > preAmmo)
        {
            canClick = true;
            isWaitingResend = false;
            StopCount();
        }
        preAmmo = curAmmo;
    }

    int GetCurAmmo()
    {

        RemoteFightPlayerPM playerPM;
        FightVehiclePM titanPM;
        FightVehicleWeaponPM weapon;
        if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(CtiPlayerManager.instance.HostPlayerID, out playerPM))
        {
            if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().vehicles.TryGetValue(playerPM.spawnTitan.uid, out titanPM))
            {
                // Ammo comes from the titan vehicle model's weapon in its activeWeapon slot; any
                // missing link yields 0.
                if (titanPM.weaponSlot.TryGetValue(titanPM.activeWeapon, out weapon))
                {
                    return weapon.curAmmo;
                }
            }
        }
        return 0;
    }

    void StartCount()
    {
        isStartCountDown = true;
        // GetReloadTime returns 0 when no titan hot weapon is current. In that case curTime drops
        // below 0 on the next Update, so the resend phase starts at once and no division by
        // totalTime happens.
        totalTime = GetReloadTime();
        curTime = totalTime;

        fillImage.SetEnableSafely(true);
        fillBg.SetEnableSafely(true);
    }

    void StopCount()
    {
        isStartCountDown = false;
        // Clearing the text also removes the 0 left when the countdown ended.
        cdText.text = string.Empty;
        fillImage.SetEnableSafely(false);
        fillBg.SetEnableSafely(false);
    }

    float GetReloadTime()
    {
        RemoteFightPlayerPM playerPM;
        if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(CtiPlayerManager.instance.HostPlayerID, out playerPM))
        {
            CtiPlayerHandle titanPlayer = CtiPlayerManager.instance.GetPlayer(playerPM.spawnTitan.uid);
            if (titanPlayer != null)
            {
                CtiVehicleWeaponModule module = titanPlayer.playerEntity.WeaponModule as CtiVehicleWeaponModule;
                if (module != null)
                {
                    CtiBaseCombatWeapon weapon1 = module.GetCurrentWeapon();
                    if (weapon1 is CtiTitanHotWeapon)
                    {
                        return ((CtiTitanHotWeapon)weapon1).WeaponData.mfReloadDuration;
                    }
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
            // On expiry, curTime is reused as the resend timer and the fill is emptied but left
            // enabled, so the overlay stays until StopCount.
            if (curTime < 0)
            {
                isStartCountDown = false;
                cdText.text = NumericStringManager.instance.GetNumber(0);
                fillImage.fillAmount = 0;
                isWaitingResend = true;
                curTime = ResendWaitTime;
                curResendCount = 0;
            }
            else
            {
                // Whole seconds are shown rounded up, so 2.3 s left displays 3, and the fill
                // shrinks linearly from 1 to 0 over totalTime.
                cdText.text = NumericStringManager.instance.GetNumber(Mathf.CeilToInt(curTime));
                fillImage.fillAmount = curTime / totalTime;
            }
        }

        // This runs in the same frame the countdown ended, so the fresh 0.5 s timer already loses
        // that frame's deltaTime.
        if (isWaitingResend)
        {
            curTime -= Time.deltaTime;
            if (curTime < 0)
            {
                curResendCount++;
                curTime = ResendWaitTime;
                if (curResendCount > ResendCount)
                {
                    isWaitingResend = false;
                    canClick = true;
                    StopCount();
                }
                else
                {
                    // Resends go through the command layer, not the local weapon module that
                    // OnClick uses.
                    CtiCommoncmd.instance.ReloadWeapon();
                }
            }
        }
    }

    public override void Close()
    {
        // Releases the shared static lock when the button closes, whatever phase it was in.
        canClick = true;
        base.Close();
    }
}
