/*
 * Translates values between the protocol enums imported here and the game's own enums, and most
 * conversions come as a pair of overloads, one for each direction. Each method is a plain switch
 * with no shared state. A matched case returns at once. Anything else falls through to Error,
 * which writes a Unity error log, and the method then returns a fallback such as Count, None,
 * Default or a NO_*_SLOT value. An unmapped input therefore never throws, and the caller sees only
 * the log and the fallback.
 */
using io.dranonix.chiji_protocol;

/// <summary>
/// 用于两个版本相似的同类型转换
/// </summary>
public static class AdaptUtility
{
    /// <summary>
    /// Collapses five firearm kinds into two weapon types: assault rifles, sniper rifles and
    /// shotguns all become AssaultRifle, while handguns and submachine guns become Pistol. The
    /// mapping is many-to-one, and this class has no overload for the reverse direction.
    /// </summary>
    public static EWeaponType AdaptWeaponType(FirearmsType type)
    {
        switch (type)
        {
            case FirearmsType.ASSAULT_RIFLE:
            case FirearmsType.SNIPER_RIFLE:
            case FirearmsType.SHOTGUN:
                return EWeaponType.AssaultRifle;
            case FirearmsType.HANDGUN:
            case FirearmsType.SUBMACHINE_GUN:
                return EWeaponType.Pistol;
        }
        Error(type.ToString());
        return EWeaponType.None;
    }

    /// <summary>
    /// The two AdaptEquipSlotType overloads are exact inverses over the four body slots. Count is
    /// the client-side fallback, and NO_EQUIPMENT_SLOT is the protocol-side one.
    /// </summary>
    public static EEquipSlotType AdaptEquipSlotType(EquipmentType type)
    {
        switch (type)
        {
            case EquipmentType.HEAD:
                return EEquipSlotType.Head;
            case EquipmentType.BODY:
                return EEquipSlotType.Body;
            case EquipmentType.LEG:
                return EEquipSlotType.Leg;
            case EquipmentType.FOOT:
                return EEquipSlotType.Foot;
        }
        Error(type.ToString());
        return EEquipSlotType.Count;
    }

    public static EquipmentType AdaptEquipSlotType(EEquipSlotType slotType)
    {
        switch (slotType)
        {
            case EEquipSlotType.Head:
                return EquipmentType.HEAD;
            case EEquipSlotType.Body:
                return EquipmentType.BODY;
            case EEquipSlotType.Leg:
                return EquipmentType.LEG;
            case EEquipSlotType.Foot:
                return EquipmentType.FOOT;
        }
        Error(slotType.ToString());
        return EquipmentType.NO_EQUIPMENT_SLOT;
    }

    /// <summary>
    /// Protocol slots are positional: SLOT1 and SLOT2 are the two hot weapon slots, SLOT3 is melee
    /// and SLOT4 is grenade. The overload below reverses this exactly, so a change on one side
    /// needs the same change in the other.
    /// </summary>
    public static EWeaponSlotType AdaptWeaponSlotType(WeaponSlotType type)
    {
        switch (type)
        {
            case WeaponSlotType.SLOT1:
                return EWeaponSlotType.HotWeapon1;
            case WeaponSlotType.SLOT2:
                return EWeaponSlotType.HotWeapon2;
            case WeaponSlotType.SLOT3:
                return EWeaponSlotType.Melee;
            case WeaponSlotType.SLOT4:
                return EWeaponSlotType.Grenade;
        }
        Error(type.ToString());
        return EWeaponSlotType.Count;
    }

    public static WeaponSlotType AdaptWeaponSlotType(EWeaponSlotType type)
    {
        switch (type)
        {
            case EWeaponSlotType.HotWeapon1:
                return WeaponSlotType.SLOT1;
            case EWeaponSlotType.HotWeapon2:
                return WeaponSlotType.SLOT2;
            case EWeaponSlotType.Melee:
                return WeaponSlotType.SLOT3;
            case EWeaponSlotType.Grenade:
                return WeaponSlotType.SLOT4;
        }
        Error(type.ToString());
        return WeaponSlotType.NO_WEAPON_SLOT;
    }

    /// <summary>
    /// Component slots have matching member names on both sides and map by name. The two overloads
    /// must keep the same five members to stay inverse.
    /// </summary>
    public static FirearmsAccessoriesType AdaptWeaponComponentSlotType(EWeaponComponentSlotType type)
    {
        switch (type)
        {
            case EWeaponComponentSlotType.MUZZLE:
                return FirearmsAccessoriesType.MUZZLE;
            case EWeaponComponentSlotType.SIGHT:
                return FirearmsAccessoriesType.SIGHT;
            case EWeaponComponentSlotType.GRIP:
                return FirearmsAccessoriesType.GRIP;
            case EWeaponComponentSlotType.BUTTSTOCK:
                return FirearmsAccessoriesType.BUTTSTOCK;
            case EWeaponComponentSlotType.MAZAZINE:
                return FirearmsAccessoriesType.MAZAZINE;
        }
        Error(type.ToString());
        return FirearmsAccessoriesType.NO_FirearmsAccessories_SLOT;
    }

    public static EWeaponComponentSlotType AdaptWeaponComponentSlotType(FirearmsAccessoriesType type)
    {
        switch (type)
        {
            case FirearmsAccessoriesType.MUZZLE:
                return EWeaponComponentSlotType.MUZZLE;
            case FirearmsAccessoriesType.SIGHT:
                return EWeaponComponentSlotType.SIGHT;
            case FirearmsAccessoriesType.GRIP:
                return EWeaponComponentSlotType.GRIP;
            case FirearmsAccessoriesType.BUTTSTOCK:
                return EWeaponComponentSlotType.BUTTSTOCK;
            case FirearmsAccessoriesType.MAZAZINE:
                return EWeaponComponentSlotType.MAZAZINE;
        }
        Error(type.ToString());
        return EWeaponComponentSlotType.Count;
    }

    /// <summary>
    /// Boy maps to Male and Girl to Female; any other gender value is logged and gives Count.
    /// </summary>
    public static ECharactorSex AdaptSex(Io.Dranonix.ChijiProtocol.Pb.GenderType type)
    {
        switch (type)
        {
            case Io.Dranonix.ChijiProtocol.Pb.GenderType.Boy:
                return ECharactorSex.Male;
            case Io.Dranonix.ChijiProtocol.Pb.GenderType.Girl:
                return ECharactorSex.Female;
        }
        Error(type.ToString());
        return ECharactorSex.Count;
    }

    public static Io.Dranonix.ChijiProtocol.Pb.GenderType AdaptSex(ECharactorSex type)
    {
        switch (type)
        {
            case ECharactorSex.Male:
                return Io.Dranonix.ChijiProtocol.Pb.GenderType.Boy;
            case ECharactorSex.Female:
                return Io.Dranonix.ChijiProtocol.Pb.GenderType.Girl;
        }
        // Unlike the other methods that return a protocol value, an unmatched sex still yields a
        // real value, Boy, so the log is the only sign of the mismatch.
        Error(type.ToString());
        return Io.Dranonix.ChijiProtocol.Pb.GenderType.Boy;
    }

    /// <summary>
    /// isHead matters only for weapon kills, where it turns the result into the Head cause; every
    /// other kill type ignores it. Example: Weapon with isHead true gives Head, but PoisonZone with
    /// isHead true still gives PoisonZone.
    /// </summary>
    public static EDeadCouse AdaptDeadCause(Io.Dranonix.ChijiProtocol.Pb.KillByType type, bool isHead = false)
    {
        switch (type)
        {
            case Io.Dranonix.ChijiProtocol.Pb.KillByType.Weapon:
                return isHead ? EDeadCouse.Head : EDeadCouse.Weapon;
            case Io.Dranonix.ChijiProtocol.Pb.KillByType.PoisonZone:
                return EDeadCouse.PoisonZone;
            case Io.Dranonix.ChijiProtocol.Pb.KillByType.BombZone:
                return EDeadCouse.BombZone;
            case Io.Dranonix.ChijiProtocol.Pb.KillByType.Falling:
                return EDeadCouse.Falling;
            case Io.Dranonix.ChijiProtocol.Pb.KillByType.Explosion:
                return EDeadCouse.Explosion;
            case Io.Dranonix.ChijiProtocol.Pb.KillByType.Dying:
                return EDeadCouse.Dying;
            case Io.Dranonix.ChijiProtocol.Pb.KillByType.VehicleExplosion:
                return EDeadCouse.VehicleExplosion;
            case Io.Dranonix.ChijiProtocol.Pb.KillByType.VehicleHit:
                return EDeadCouse.VehicleHit;
            case Io.Dranonix.ChijiProtocol.Pb.KillByType.VehicleLeave:
                return EDeadCouse.VehicleLeave;
            case Io.Dranonix.ChijiProtocol.Pb.KillByType.VehicleCrash:
                return EDeadCouse.VehicleCrash;
        }
        Error(type.ToString());
        return EDeadCouse.Count;
    }


    /// <summary>
    /// Rank fields and leaderboard sections run in opposite order. Field1 pairs with Section6 and
    /// Field6 with Section1, so field n gives section 7 − n; for example, Field2 gives Section5.
    /// </summary>
    public static Io.Dranonix.ChijiProtocol.Pb.LeaderboardSectionType AdaptLeaderboardSectionType(ERankField type)
    {
        switch (type)
        {
            case ERankField.Field1:
                return Io.Dranonix.ChijiProtocol.Pb.LeaderboardSectionType.Section6;
            case ERankField.Field2:
                return Io.Dranonix.ChijiProtocol.Pb.LeaderboardSectionType.Section5;
            case ERankField.Field3:
                return Io.Dranonix.ChijiProtocol.Pb.LeaderboardSectionType.Section4;
            case ERankField.Field4:
                return Io.Dranonix.ChijiProtocol.Pb.LeaderboardSectionType.Section3;
            case ERankField.Field5:
                return Io.Dranonix.ChijiProtocol.Pb.LeaderboardSectionType.Section2;
            case ERankField.Field6:
                return Io.Dranonix.ChijiProtocol.Pb.LeaderboardSectionType.Section1;
        }
        Error(type.ToString());
        return Io.Dranonix.ChijiProtocol.Pb.LeaderboardSectionType.Default;
    }

    /// <summary>
    /// Inverse of the method above: Section3 returns Field4. Default, or any other unlisted
    /// section, is logged and returns Count.
    /// </summary>
    public static ERankField AdaptLeaderboardSectionType(Io.Dranonix.ChijiProtocol.Pb.LeaderboardSectionType type)
    {
        switch (type)
        {
            case Io.Dranonix.ChijiProtocol.Pb.LeaderboardSectionType.Section1:
                return ERankField.Field6;
            case Io.Dranonix.ChijiProtocol.Pb.LeaderboardSectionType.Section2:
                return ERankField.Field5;
            case Io.Dranonix.ChijiProtocol.Pb.LeaderboardSectionType.Section3:
                return ERankField.Field4;
            case Io.Dranonix.ChijiProtocol.Pb.LeaderboardSectionType.Section4:
                return ERankField.Field3;
            case Io.Dranonix.ChijiProtocol.Pb.LeaderboardSectionType.Section5:
                return ERankField.Field2;
            case Io.Dranonix.ChijiProtocol.Pb.LeaderboardSectionType.Section6:
                return ERankField.Field1;
        }
        Error(type.ToString());
        return ERankField.Count;
    }

    /// <summary>
    /// Splits one combined leaderboard type into a fight mode and a rank type through the out
    /// parameters. The bool result is the success signal to check, because on failure both outputs
    /// are still assigned, to their Count values.
    /// </summary>
    public static bool AdaptLeaderboardType(Io.Dranonix.ChijiProtocol.Pb.LeaderboardType type, out EFightMode fightMode, out ERankType rankType)
    {
        switch (type)
        {
            case Io.Dranonix.ChijiProtocol.Pb.LeaderboardType.SoloKill:
                fightMode = EFightMode.Solo;
                rankType = ERankType.Kill;
                return true;
            case Io.Dranonix.ChijiProtocol.Pb.LeaderboardType.SoloWin:
                fightMode = EFightMode.Solo;
                rankType = ERankType.Win;
                return true;
            case Io.Dranonix.ChijiProtocol.Pb.LeaderboardType.Team2Kill:
                fightMode = EFightMode.Team2;
                rankType = ERankType.Kill;
                return true;
            case Io.Dranonix.ChijiProtocol.Pb.LeaderboardType.Team2Win:
                fightMode = EFightMode.Team2;
                rankType = ERankType.Win;
                return true;
            case Io.Dranonix.ChijiProtocol.Pb.LeaderboardType.Team4Kill:
                fightMode = EFightMode.Team4;
                rankType = ERankType.Kill;
                return true;
            case Io.Dranonix.ChijiProtocol.Pb.LeaderboardType.Team4Win:
                fightMode = EFightMode.Team4;
                rankType = ERankType.Win;
                return true;
        }
        // Out parameters must be assigned on every path, so the failure path sets both to Count
        // before logging.
        fightMode = EFightMode.Count;
        rankType = ERankType.Count;
        Error(type.ToString());
        return false;
    }

    /// <summary>
    /// Rebuilds the combined type from a mode and a rank: the mode picks the branch and the rank
    /// picks the case inside it. For example, Team2 with Win gives Team2Win.
    /// </summary>
    public static Io.Dranonix.ChijiProtocol.Pb.LeaderboardType AdaptLeaderboardType(EFightMode fightMode, ERankType rankType)
    {
        if(fightMode == EFightMode.Solo)
        {
            switch (rankType)
            {
                case ERankType.Kill:
                    return Io.Dranonix.ChijiProtocol.Pb.LeaderboardType.SoloKill;
                case ERankType.Win:
                    return Io.Dranonix.ChijiProtocol.Pb.LeaderboardType.SoloWin;
            }
        }
        else if(fightMode == EFightMode.Team2)
        {
            switch (rankType)
            {
                case ERankType.Kill:
                    return Io.Dranonix.ChijiProtocol.Pb.LeaderboardType.Team2Kill;
                case ERankType.Win:
                    return Io.Dranonix.ChijiProtocol.Pb.LeaderboardType.Team2Win;
            }
        }
        else if(fightMode == EFightMode.Team4)
        {
            switch (rankType)
            {
                case ERankType.Kill:
                    return Io.Dranonix.ChijiProtocol.Pb.LeaderboardType.Team4Kill;
                case ERankType.Win:
                    return Io.Dranonix.ChijiProtocol.Pb.LeaderboardType.Team4Win;
            }
        }

        // Reached both for an unknown mode and for a known mode whose rank is neither Kill nor
        // Win. In either case only the mode name is logged and Default is returned.
        Error(fightMode.ToString());
        return Io.Dranonix.ChijiProtocol.Pb.LeaderboardType.Default;
    }

    /// <summary>
    /// Shared failure hook for every adapter. It only writes the unmatched value's name to Unity's
    /// error log and never throws, so execution always goes on to the caller's fallback return.
    /// </summary>
    public static void Error(string name)
    {
        UnityEngine.Debug.LogError(name + "is Not Fit!!!");
    }
}
