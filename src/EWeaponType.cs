/// <summary>How a gun is held: long guns (rifles, sniper rifles, shotguns) as an assault rifle, short ones (handguns, submachine guns) as a pistol.</summary>
public enum EWeaponType
{
    None,
    AssaultRifle,
    Pistol,
}
