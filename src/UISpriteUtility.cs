/*
 * Resolves sprites by asset path and caches each result, and maps item ids, nations and death
 * causes onto paths or item data. Lobby items are looked up in the cash item map, then in the
 * chest map, and then fall back to battle item data, whose icon getter is chosen by the item's
 * data class. The four lobby and battle transition methods each only empty the cache.
 */
using System.Collections.Generic;
using Chiji.Game.Data;
using Chiji.Game.Weapon;
using UnityEngine;

/// <summary>
/// 界面图片：按资源路径或静态数据 id 取得 Sprite（图标预制上的 SpriteRenderer），带缓存；
/// 进出大厅、战斗时清理缓存
/// </summary>
public static class UISpriteUtility
{
    public enum EDeadCause
    {
        VehicleExplo,
        VehicleHit,
        TitanHit,
    }

    private const string NationSpritePath = "Exporter/UI/Common/Nation/";
    private const string DeadCauseSpritePath = "Exporter/UI/Battle/DeadCause/";

    private static readonly Dictionary<string, Sprite> spriteCache = new Dictionary<string, Sprite>();

    /// <summary>
    /// 路径对应的图标
    /// </summary>
    public static Sprite GetSprite(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        Sprite sprite;
        // A cached null also returns here, so a path that gave no sprite is not loaded again until
        // the cache is cleared.
        if (spriteCache.TryGetValue(path, out sprite))
        {
            return sprite;
        }
        GameObject prefab = SA.Common.ResourceManager.instance.GetPrefab(path, false);
        if (prefab != null)
        {
            SpriteRenderer renderer = prefab.GetComponent<SpriteRenderer>();
            if (renderer != null)
            {
                sprite = renderer.sprite;
            }
        }
        // Stored even when null, that is when there is no prefab or the prefab has no
        // SpriteRenderer.
        spriteCache[path] = sprite;
        return sprite;
    }

    /// <summary>
    /// 国旗
    /// </summary>
    public static Sprite GetNationSprite(int nation)
    {
        // For example, nation 86 reads "Exporter/UI/Common/Nation/86".
        return GetSprite(NationSpritePath + nation);
    }

    /// <summary>
    /// 大厅道具（货币、宝箱、战斗道具）的图标
    /// </summary>
    public static Sprite GetItemSprite(int rid)
    {
        StaticDataManager data = Singleton<StaticDataManager>.instance;
        // Cash items are checked before chests, so an id in both maps gets the cash item icon.
        if (data.GetCashItemMap().ContainsKey(rid))
        {
            return GetSprite(data.getCashItem(rid).Icon);
        }
        if (data.GetChestInfoMap().ContainsKey(rid))
        {
            return GetSprite(data.getChestInfo(rid).Icon);
        }
        return GetItemIconSprite(rid);
    }

    /// <summary>
    /// 战斗道具的小图标
    /// </summary>
    public static Sprite GetItemIconSprite(int rid)
    {
        ItemDataManager.ItemDataCtx ctx = Singleton<ItemDataManager>.instance.GetItem(rid);
        if (ctx == null || ctx.mData == null)
        {
            return null;
        }
        ItemData item = ctx.mData;
        // The tests run in this order and the first matching data class picks the getter; any
        // other class gives null.
        if (item is CtiWeaponData) return ((CtiWeaponData)item).GetSmallIcon();
        if (item is CtiGrenadeData) return ((CtiGrenadeData)item).GetSmallIcon();
        if (item is CtiSupplyData) return ((CtiSupplyData)item).GetIcon();
        if (item is CtiAmmoData) return ((CtiAmmoData)item).GetIcon();
        if (item is CtiPackageData) return ((CtiPackageData)item).GetIcon();
        if (item is CtiEquipmentDataBase) return ((CtiEquipmentDataBase)item).GetIcon();
        return null;
    }

    /// <summary>
    /// 武器大图
    /// </summary>
    public static Sprite GetWeaponSprite(int rid)
    {
        ItemDataManager.ItemDataCtx ctx = Singleton<ItemDataManager>.instance.GetItem(rid);
        if (ctx == null) return null;
        // Weapons and grenades get their big icon; other items fall back to the small icon lookup.
        if (ctx.mData is CtiWeaponData) return ((CtiWeaponData)ctx.mData).GetBigIcon();
        if (ctx.mData is CtiGrenadeData) return ((CtiGrenadeData)ctx.mData).GetBigIcon();
        return GetItemIconSprite(rid);
    }

    /// <summary>
    /// 武器剪影（泰坦武器栏）
    /// </summary>
    public static Sprite GetWeaponSilhouetteSprite(int rid)
    {
        ItemDataManager.ItemDataCtx ctx = Singleton<ItemDataManager>.instance.GetItem(rid);
        if (ctx == null) return null;
        // Weapons use their small icon; every other item goes through GetItemIconSprite.
        if (ctx.mData is CtiWeaponData) return ((CtiWeaponData)ctx.mData).GetSmallIcon();
        return GetItemIconSprite(rid);
    }

    /// <summary>
    /// 非武器的死亡原因图标（载具爆炸、撞击、泰坦）
    /// </summary>
    public static Sprite GetDeadCauseSprite(EDeadCause cause)
    {
        // The enum name becomes the file name; for example, TitanHit reads
        // "Exporter/UI/Battle/DeadCause/TitanHit".
        return GetSprite(DeadCauseSpritePath + cause);
    }

    public static void PrepareOnLobbyEnter()
    {
        // Emptying the cache makes every later lookup load its prefab again.
        spriteCache.Clear();
    }

    public static void CleanOnLobbyExit()
    {
        spriteCache.Clear();
    }

    public static void PrepareOnBattleEnter()
    {
        spriteCache.Clear();
    }

    public static void CleanOnBattleExit()
    {
        spriteCache.Clear();
    }
}
