/*
 * Displays two titan weapon slots: the outer widget creates a WeaponCell for slot 0 and one for
 * slot 1, then forwards SetPlayer to both. Each cell reads its slot's weapon from the player's
 * weapon module, shows its silhouette, marks whether it is the current weapon, and hides itself
 * when the slot gives no weapon. A cell refreshes on Titan_Weapon_Update events matching the
 * player's uid. Clicking a cell whose weapon is not current sends ChangeVehicleWeapon with its
 * slot. Update polls clip and max ammo every frame for hot weapons.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Player;
using Chiji.Game.Entity;
using Chiji.Network;
using Chiji.cache.proxy_model;
using Chiji.Game.Weapon;
using UnityEngine.EventSystems;

public class BattleTitanWeaponsWidget : UIComponent
{

    WeaponCell curCell;
    WeaponCell otherCell;
    enum EWidget
    {
        CurCell,
        OtherCell
    }

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        // Without an inventory, Init returns false before the cells exist, so curCell stays null
        // and SetPlayer does nothing.
        if (inventory == null)
            return false;
        curCell = inventory.AddComponent<WeaponCell>((int)EWidget.CurCell);
        otherCell = inventory.AddComponent<WeaponCell>((int)EWidget.OtherCell);
        curCell.Initialize(m_window, 0);
        otherCell.Initialize(m_window, 1);
        return base.Init();
    }

    public void SetPlayer(CtiPlayerHandle player)
    {
        // Guards calls made before Init or after a failed Init. otherCell is created together with
        // curCell, so one check covers both.
        if (curCell == null)
            return;
        curCell.SetPlayer(player);
        otherCell.SetPlayer(player);
    }

    class WeaponCell : UIComponent
    {
        Text curAmmoText;
        Text maxAmmoText;
        Image iconImage;
        Image disableImage;
        Image enableImage;
        bool isCurweapon;
        CtiPlayerHandle player;
        CtiBaseCombatWeapon hotWeapon;
        int weaponSlot;

        enum EWidget
        {
            IconImage,
            CurAmmo,
            MaxAmmo,
            DisableImage,
            EnableImage,
        }

        /// <summary>
        /// The slot is stored before calling the base Initialize, so any code run from there
        /// already sees it.
        /// </summary>
        public void Initialize(UIWindow window, int weaponSlot)
        {
            this.weaponSlot = weaponSlot;
            Initialize(window);
        }

        protected override bool Init()
        {
            var inventory = GetComponent<GameObjectInventory>();
            curAmmoText = inventory.GetComponent<Text>((int)EWidget.CurAmmo);
            maxAmmoText = inventory.GetComponent<Text>((int)EWidget.MaxAmmo);
            iconImage = inventory.GetComponent<Image>((int)EWidget.IconImage);
            enableImage = inventory.GetComponent<Image>((int)EWidget.EnableImage);
            disableImage = inventory.GetComponent<Image>((int)EWidget.DisableImage);
            UIEventListener.Get(gameObject).SetEvent(UIEventType.PointerClick, OnClicked);
            return base.Init();
        }
        protected override void RegisterListener()
        {
            EventManager.instance.RegisterListener<int>(EventID.Titan_Weapon_Update, OnActorWeaponChanged);
        }
        protected override void RemoveListener()
        {
            EventManager.instance.RemoveListener<int>(EventID.Titan_Weapon_Update, OnActorWeaponChanged);
        }

        void OnActorWeaponChanged(int titanId)
        {
            // titanId is compared with the handle's uid. Events for other titans, and events that
            // arrive before SetPlayer, are ignored.
            if (player != null && player.playerEntity != null && player.uid == titanId)
            {
                RefreshWidget();
            }
        }

        void OnClicked(UIEvent e)
        {
            // Clicking the cell that already holds the current weapon sends nothing. The
            // comparison is by reference against the weapon cached by the last refresh.
            if (player != null && player.playerEntity != null && hotWeapon != player.playerEntity.WeaponModule.GetCurrentWeapon())
            {
                CtiCommoncmd.instance.ChangeVehicleWeapon(weaponSlot);
            }
        }

        void RefreshWidget()
        {
            int curRid = 0;
            CtiAbstractWeaponSystem weaponSystem = player.playerEntity.WeaponModule;
            ActorEntityWrapper actorEntity;
            // When the controller is an ActorEntityWrapper, the weapon-equip motion fetched with
            // argument 1 from its motion controller has its switch triggered before the icons
            // update.
            if (player.playerEntity.playerController is ActorEntityWrapper)
            {
                actorEntity = player.playerEntity.playerController as ActorEntityWrapper;
                var mc = actorEntity.MotionCtr;
                if (mc != null)
                {
                    var weaponEquip = mc.GetMotion<com.ootii.AnimationControllers.BasicWeaponEquip>(1);
                    if (weaponEquip != null)
                        weaponEquip.SetSwitch();
                }
            }
            // The out parameter overwrites hotWeapon whatever the result. An empty slot leaves
            // curRid at 0, which is what the silhouette lookup then receives.
            if (weaponSystem.GetWeapon(weaponSlot, out hotWeapon))
            {
                curRid = hotWeapon.Rid;

            }
            iconImage.sprite = UISpriteUtility.GetWeaponSilhouetteSprite(curRid);
            // Exactly one of the enable and disable images is shown, chosen by reference equality
            // with the module's current weapon.
            enableImage.SetEnableSafely(hotWeapon == weaponSystem.GetCurrentWeapon());
            disableImage.SetEnableSafely(!(hotWeapon == weaponSystem.GetCurrentWeapon()));
            // The whole cell is deactivated when its slot produced a null weapon.
            SetActive(!(hotWeapon == null));
        }

        void Update()
        {
            // Only hot weapons show ammo, and other weapons leave the texts as they last were.
            // Clip and max values are re-read every frame instead of on events.
            if (hotWeapon != null && hotWeapon is CtiBaseHotWeapon && player != null && player.playerEntity != null)
            {
                curAmmoText.text = NumericStringManager.instance.GetNumber(hotWeapon.GetClip1());
                int max = hotWeapon.WeaponData.miMaxClip1;
                maxAmmoText.text = NumericStringManager.instance.GetNumber(max);
            }
        }
        public void SetPlayer(CtiPlayerHandle player)
        {
            // RefreshWidget reads player.playerEntity directly, so the handle passed here needs a
            // live entity.
            this.player = player;
            RefreshWidget();
        }
    }
}
