namespace Chiji.Game
{
    /// <summary>Ids of client events that weapons raise, in the one client-event numbering.</summary>
    public static class ClientEventID
    {
        /// <summary>A vehicle weapon fired ("slotIndex", "shootDir"); = EventID.EVT_VEHICLE_WEAPON_SHOOT.</summary>
        public const int Player_VehicleShoot = (int)EventID.EVT_VEHICLE_WEAPON_SHOOT;

        /// <summary>A simulated bullet was spawned ("weaponSlot", "bulletType", "bullet");
        /// = CtiGameplayFramework.EClientGameplayEvent.e_ClientGameplayEvt_AddBullet.</summary>
        public const int Player_FireBullet = (int)CtiGameplayFramework.EClientGameplayEvent.e_ClientGameplayEvt_AddBullet;
    }
}
