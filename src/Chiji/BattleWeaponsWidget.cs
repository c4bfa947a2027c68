/*
 * Shows two weapon cells for one player: one for the weapon in hand, and one for the other of the
 * primary and secondary slots. SetPlayer passes the player to both cells. Each cell then refreshes
 * on weapon pick and change events for that player, works out its slot, shows the weapon
 * silhouette and enabled state, and hides itself when the slot is empty. Every frame a cell writes
 * its weapon's clip and reserve ammo. A click switches to the cell's slot unless that weapon is
 * already in hand.
 */
namespace Chiji
{
    using Chiji.Game.Entity;
    using Chiji.Game.Player;
    using Chiji.Game.Weapon;
    using Chiji.Gameplay.UI;
    using Chiji.Gameplay.Utilities;
    using Chiji.Util;
    using UnityEngine;
    using UnityEngine.UI;

    public class BattleWeaponsWidget : UIComponent
    {
        private enum EWidget
        {
            CurCell,
            OtherCell,
        }

        private WeaponCell curCell;
        private WeaponCell otherCell;

        protected override bool Init()
        {
            var gOInventory = GetComponent<GameObjectInventory>();
            // Returning false leaves both cells null, so later SetPlayer calls return early.
            if (gOInventory == null)
            {
                return false;
            }

            curCell = gOInventory.AddComponent<WeaponCell>((int)EWidget.CurCell);
            otherCell = gOInventory.AddComponent<WeaponCell>((int)EWidget.OtherCell);
            // The flag marks which cell follows the weapon in hand and which follows the other
            // slot.
            curCell.Initialize(m_window, true);
            otherCell.Initialize(m_window, false);
            return base.Init();
        }

        public void SetPlayer(CtiPlayerHandle player)
        {
            // Covers a SetPlayer call made before Init created the cells.
            if (curCell == null)
            {
                //error case.
                return;
            }
            curCell.SetPlayer(player);
            otherCell.SetPlayer(player);
        }

        private class WeaponCell : UIComponent
        {
            private enum EWidget
            {
                IconImage,
                CurAmmo,
                MaxAmmo,
                DisableImage,
                EnableImage,
            }

            private Text curAmmoText;
            private Text maxAmmoText;
            private Image iconImage;
            private Image disableImage;
            private Image enableImage;
            private bool isCurweapon;

            private CtiPlayerHandle player;
            /// <summary>
            /// Weapon held in this cell's slot. It is compared with the current weapon for
            /// highlighting and clicks.
            /// </summary>
            private CtiBaseCombatWeapon hotWeapon;
            // 1 main weapon, 2 second weapon
            private int weaponSlot;

            /// <summary>
            /// Stores the cell's role, then runs the normal Initialize.
            /// </summary>
            public void Initialize(UIWindow window, bool isCurWeapon)
            {
                isCurweapon = isCurWeapon;
                Initialize(window);
            }

            protected override bool Init()
            {
                var gOInventory = GetComponent<GameObjectInventory>();
                curAmmoText = gOInventory.GetComponent<Text>((int)EWidget.CurAmmo, false);
                maxAmmoText = gOInventory.GetComponent<Text>((int)EWidget.MaxAmmo, false);
                iconImage = gOInventory.GetComponent<Image>((int)EWidget.IconImage, false);
                enableImage = gOInventory.GetComponent<Image>((int)EWidget.EnableImage, false);
                disableImage = gOInventory.GetComponent<Image>((int)EWidget.DisableImage, false);
                UIEventListener.Get(gameObject).SetEvent(UIEventType.PointerClick, OnClicked);
                return base.Init();
            }

            protected override void RegisterListener()
            {
                // All three events share one handler, which filters by player uid.
                Singleton<EventManager>.instance.RegisterListener<int>(EventID.Actor_OtherWeapon_Pick, OnActorWeaponChanged);
                Singleton<EventManager>.instance.RegisterListener<int>(EventID.Actor_CurWeapon_Pick, OnActorWeaponChanged);
                Singleton<EventManager>.instance.RegisterListener<int>(EventID.Actor_CurWeapon_Changed, OnActorWeaponChanged);
            }

            protected override void RemoveListener()
            {
                Singleton<EventManager>.instance.RemoveListener<int>(EventID.Actor_OtherWeapon_Pick, OnActorWeaponChanged);
                Singleton<EventManager>.instance.RemoveListener<int>(EventID.Actor_CurWeapon_Pick, OnActorWeaponChanged);
                Singleton<EventManager>.instance.RemoveListener<int>(EventID.Actor_CurWeapon_Changed, OnActorWeaponChanged);
            }

            private void OnActorWeaponChanged(int playerId)
            {
                // Ignores events for other players, or events that arrive before SetPlayer.
                if (CtiUtility.IsPlayerValid(player) && player.uid == playerId)
                {
                    RefreshWidget();
                }
            }

            private void OnClicked(UIEvent e)
            {
                if (weaponSlot == 0)
                {
                    return;
                }
                // The input handler receives this cell's slot number, and only when this cell's
                // weapon is not already in hand.
                if (CtiUtility.IsPlayerValid(player) && hotWeapon != player.playerEntity.WeaponModule.GetCurrentWeapon())
                {
                    Singleton<InputHandler>.instance.ChangeWeapon(weaponSlot);
                }
            }

            private void RefreshWidget()
            {
                int rid = 0;
                var weaponSys = player.playerEntity.WeaponModule;
                // When Primary or Secondary is in hand, the current cell takes that slot and the
                // other cell the opposite. For example, Secondary in hand gives Primary to the
                // other cell. With any other slot in hand, weaponSlot keeps its last value.
                if (weaponSys.GetCurrentWeaponSlotIndex() == (int)EWeaponSlot.Primary || weaponSys.GetCurrentWeaponSlotIndex() == (int)EWeaponSlot.Secondary)
                {
                    if (isCurweapon)
                    {
                        weaponSlot = weaponSys.GetCurrentWeaponSlotIndex();
                    }
                    else
                    {
                        int curSlot = weaponSys.GetCurrentWeaponSlotIndex();
                        if (curSlot == (int)EWeaponSlot.Primary)
                        {
                            weaponSlot = (int)EWeaponSlot.Secondary;
                        }
                        else if (curSlot == (int)EWeaponSlot.Secondary)
                        {
                            weaponSlot = (int)EWeaponSlot.Primary;
                        }
                    }
                }
                // On a first refresh with neither slot in hand, the defaults are Primary for the
                // current cell and Secondary for the other.
                if (weaponSlot == 0)
                {
                    weaponSlot = isCurweapon ? (int)EWeaponSlot.Primary : (int)EWeaponSlot.Secondary;
                }
                // rid stays 0 when the lookup fails, and that value is passed to
                // GetWeaponSilhouetteSprite.
                if (weaponSys.GetWeapon(weaponSlot, out hotWeapon))
                {
                    rid = hotWeapon.Rid;
                }
                iconImage.sprite = UISpriteUtility.GetWeaponSilhouetteSprite(rid);
                // The cell is highlighted when its weapon is the one in hand, and dimmed
                // otherwise.
                enableImage.SetEnableSafely(hotWeapon == weaponSys.GetCurrentWeapon());
                disableImage.SetEnableSafely(hotWeapon != weaponSys.GetCurrentWeapon());
                // An empty slot hides the whole cell.
                SetActive(hotWeapon != null);
            }

            void Update()
            {
                if (!CtiUtility.IsPlayerValid(player))
                {
                    return;
                }

                // Ammo text is updated only for CtiBaseHotWeapon weapons.
                if (hotWeapon != null && hotWeapon is CtiBaseHotWeapon)
                {
                    curAmmoText.text = Singleton<NumericStringManager>.instance.GetNumber((int)hotWeapon.GetClip1());
                    // Titan mode shows the weapon's max clip size. Otherwise it shows the ammo of
                    // that type the player carries.
                    int maxAmmoCount = CtiUtility.IsTitanMode() ? hotWeapon.WeaponData.miMaxClip1 : (player.playerEntity.entityData as CtiPlayerData).GetAmmoCount(hotWeapon.WeaponData.meAmmo1Type);
                    maxAmmoText.text = Singleton<NumericStringManager>.instance.GetNumber(maxAmmoCount);
                }
            }

            public void SetPlayer(CtiPlayerHandle player)
            {
                // Refreshing at once lets the cell show its state before any weapon event arrives.
                this.player = player;
                RefreshWidget();
            }
        }
    }
}
