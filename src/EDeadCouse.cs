/// <summary>
/// Cause of death shown in kill notices and the settlement; the value indexes their text-id tables
/// (weapon, head shot, falling, poison zone, bomb zone, explosion, ...).
/// </summary>
public enum EDeadCouse
{
    Weapon = 0,
    Head,
    Falling,
    PoisonZone,
    BombZone,
    Explosion,
    Dying,
    VehicleExplosion,
    VehicleHit,
    VehicleLeave,
    VehicleCrash,
    Count,
}
