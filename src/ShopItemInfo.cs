/*
 * Builds a display record for one shop entry or owned item by copying ids from a shop row, then
 * filling title, description, icon and a bonus flag from static data picked by item type. The
 * three shop Adapt overloads end by copying prices from a server item DTO through SetCash.
 * Adapt(rid, itemType) instead reads owned counts from the player proxy model and marks the record
 * owned. GetDescripetion later turns the hasMessage flag and static data into rich-text tooltip
 * lines. OnRelease clears equip state, prices and the sprite.
 */
using System.Collections.Generic;
using Chiji.Game.Data;
using io.dranonix.chiji.fbs;
using Io.Dranonix.ChijiProtocol.Pb;
using UnityEngine;
using Chiji.cache.proxy_model;

public class ShopItemInfo : AbstractSmartObj
{
    public int id;
    public int itemId;
    public int titleId;
    public int descId;
    public int type;
    public int count;
    public bool isNew;
    public Sprite sprite;
    public bool isOwned;
    public bool isEquiped;
    public int sort;
    /// <summary>
    /// Price in the currency whose id the game config names Cash1RId (cash2 uses Cash2RId); set by
    /// SetCash and reset to -1 by OnRelease.
    /// </summary>
    public int cash1;
    public int cash2;
    /// <summary>
    /// Set only when static data holds a bonus or extra text; GetDescripetion builds hat and
    /// backpack text only when this is true.
    /// </summary>
    public bool hasMessage;
    /// <summary>
    /// Copied from the shop row's Text; ShopMoneyContain assigns it as the Id of its no-money
    /// localization text.
    /// </summary>
    public int reasonID;
    public int buttonType;
    /// <summary>
    /// Prices with a count of zero or more, in DTO order; ShopMoneyContain reads the first one or
    /// two entries.
    /// </summary>
    public List<CashDTO> cashDtoList = new List<CashDTO>();
    /// <summary>
    /// ShopItemType picks which static table supplies title, description and icon. A type outside
    /// the four branches, or an id missing from its table, leaves those fields unchanged.
    /// </summary>
    public void Adapt(ShopItem item, ShopItemDTO itemDto)
    {
        id = item.Rid;
        sort = item.Sort;
        itemId = item.ItemID;
        count = 0;
        reasonID = item.Text;
        buttonType = item.GetType;
        if (item.ShopItemType == (int)EShopItemType.ParachuteBase)
        {
            if (Singleton<StaticDataManager>.instance.parachuteBaseInfoMap.TryGetValue(itemId, out ParachuteBaseInfo m))
            {
                titleId = m.Title;
                descId = m.Overview;
                // Art is a nullable sub-table; without it the sprite keeps whatever value it had.
                if (m.Art != null)
                {
                    sprite = UISpriteUtility.GetSprite(m.Art.Value.Icon);
                }
            }
        }
        else if (item.ShopItemType == (int)EShopItemType.Parachute)
        {
            if (Singleton<StaticDataManager>.instance.parachuteInfoMap.TryGetValue(itemId, out ParachuteInfo m))
            {
                titleId = m.Title;
                descId = m.Overview;
                if (m.Art != null)
                {
                    sprite = UISpriteUtility.GetSprite(m.Art.Value.Icon);
                }
            }
        }
        else if (item.ShopItemType == (int)EShopItemType.Hat)
        {
            HatInfo m = Singleton<StaticDataManager>.instance.getHatInfo(itemId);
            // getHatInfo returns a table struct rather than a bool, so a null ByteBuffer is the
            // sign that there is no row to read.
            if (m.ByteBuffer != null)
            {
                titleId = m.Title;
                descId = m.Overview;
                // Either bonus is enough: CashRewardAdd 5 with CashLimitAdd 0 gives true.
                hasMessage = m.CashLimitAdd > 0 || m.CashRewardAdd > 0;
                if (m.Art != null)
                {
                    sprite = UISpriteUtility.GetSprite(m.Art.Value.Icon);
                }
            }

        } else if (item.ShopItemType == (int)EShopItemType.BackPack)
        {
            BackpackInfo m = Singleton<StaticDataManager>.instance.getBackPackInfo(itemId);
            if (m.ByteBuffer != null)
            {
                titleId = m.Title;
                descId = m.Overview;
                hasMessage = m.SpaceAdd > 0;
                if (m.Art != null)
                {
                    sprite = UISpriteUtility.GetSprite(m.Art.Value.Icon);
                }
            }

        }
        // The raw shop type is stored after the branches; GetDescripetion and GetItemNum switch on
        // it later.
        type = item.ShopItemType;
        isOwned = false;
        // Prices come last; with a null DTO the list and cash1/cash2 keep their earlier contents.
        SetCash(itemDto);

    }
    /// <summary>
    /// Rebuilds cashDtoList and copies the counts of the two configured currencies into cash1 and
    /// cash2. A negative count stays out of the list but still reaches cash1 or cash2 if its type
    /// matches. A type that matches neither config id goes only to the list.
    /// </summary>
    private void SetCash(ShopItemDTO itemDto)
    {
        if (itemDto != null)
        {
            // Clearing first stops a reused record from piling up prices from an earlier Adapt.
            cashDtoList.Clear();
            for (int i = 0; i < itemDto.Cash.Count; i++)
            {
                CashDTO cashDto = itemDto.Cash[i];
                if (cashDto.Count >= 0)
                    cashDtoList.Add(cashDto);
                if (cashDto.CashType == Singleton<StaticDataManager>.instance.GetGameConfig().Cash1RId)
                {
                    cash1 = cashDto.Count;
                }
                else if (cashDto.CashType == Singleton<StaticDataManager>.instance.GetGameConfig().Cash2RId)
                {
                    cash2 = cashDto.Count;
                }
            }
        }

    }
    /// <summary>
    /// Reason and button type come from the ShopSkill row fetched again by Rid, and text and icon
    /// from the Skill table by SkillID. hasMessage is set whenever the skill row exists.
    /// </summary>
    public void Adapt(ShopSkill item, ShopItemDTO itemDto)
    {
        id = item.Rid;
        sort = item.Sort;
        itemId = item.SkillID;
        count = 0;
        ShopSkill info = Singleton<StaticDataManager>.instance.getShopSkill(id);
        if (info.ByteBuffer != null)
        {
            reasonID = info.Text;
            buttonType = info.GetType;
        }
        Skill m = Singleton<StaticDataManager>.instance.getSkill(itemId);
        if (m.ByteBuffer != null)
        {
            titleId = m.Title;
            descId = m.Describe;
            sprite = UISpriteUtility.GetSprite(m.Icon);
            hasMessage = true;
        }
        type = item.ShopSkillType;
        isOwned = false;
        SetCash(itemDto);
    }
    /// <summary>
    /// Title, description and the large icon come from the agent's Art sub-table, which must be
    /// present and hold data; otherwise those fields and hasMessage are untouched.
    /// </summary>
    public void Adapt(ShopAgent item, ShopItemDTO itemDto)
    {
        id = item.Rid;
        sort = item.Sort;
        itemId = item.AgentID;
        count = 0;
        ShopAgent info = Singleton<StaticDataManager>.instance.getShopAgent(id);
        if (info.ByteBuffer != null)
        {
            reasonID = info.Text;
            buttonType = info.GetType;
        }
        Agent m = Singleton<StaticDataManager>.instance.getAgent(itemId);
        if (m.ByteBuffer != null)
        {
            if (m.Art != null && m.Art.Value.ByteBuffer != null)
            {
                titleId = m.Art.Value.Title;
                descId = m.Art.Value.Describe;
                sprite = UISpriteUtility.GetSprite(m.Art.Value.IconL);
                hasMessage = true;
            }
        }
        type = item.ShopAgentType;
        isOwned = false;
        SetCash(itemDto);
    }
    /// <summary>
    /// Hats, backpacks and skills get rich text built from static data. Other types, missing rows,
    /// or a hat or backpack with hasMessage false give an empty string; a break falls through to
    /// the final return.
    /// </summary>
    public static string GetDescripetion(ShopItemInfo item)
    {
        switch ((EShopItemType)item.type)
        {
            case EShopItemType.Hat:
                HatInfo m = Singleton<StaticDataManager>.instance.getHatInfo(item.itemId);
                if (m.ByteBuffer != null && item.hasMessage)
                {

                    System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                    // With CashRewardAdd 3 and CashLimitAdd 0 only the reward line is added:
                    // label, bold coloured "+3", newline, then the small bracketed note below.
                    if (m.CashRewardAdd > 0)
                    {
                        stringBuilder.Append(Singleton<StaticDataManager>.instance.GetLocalizationText(18187));
                        stringBuilder.Append("<color=#FFB82AFF><b>+");
                        stringBuilder.Append(m.CashRewardAdd.ToString());
                        stringBuilder.Append("</b></color>\n");
                    }
                    if (m.CashLimitAdd > 0)
                    {
                        stringBuilder.Append(Singleton<StaticDataManager>.instance.GetLocalizationText(16110));
                        stringBuilder.Append("<color=#FFB82AFF><b>+");
                        stringBuilder.Append(m.CashLimitAdd.ToString());
                        stringBuilder.Append("</b></color>\n");
                    }
                    stringBuilder.Append("<size=12>(");
                    stringBuilder.Append(Singleton<StaticDataManager>.instance.GetLocalizationText(19231));
                    stringBuilder.Append(")</size>");
                    return stringBuilder.ToString();
                }
                break;
            case EShopItemType.BackPack:
                BackpackInfo n = Singleton<StaticDataManager>.instance.getBackPackInfo(item.itemId);
                if (n.ByteBuffer != null && item.hasMessage)
                {
                    System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                    stringBuilder.Append(Singleton<StaticDataManager>.instance.GetLocalizationText(18130));
                    stringBuilder.Append("<color=#FFB82AFF><b>+");
                    stringBuilder.Append(n.SpaceAdd.ToString());
                    stringBuilder.Append("</b></color>\n<size=12>(");
                    stringBuilder.Append(Singleton<StaticDataManager>.instance.GetLocalizationText(19231));
                    stringBuilder.Append(")</size>");
                    return stringBuilder.ToString();
                }
                break;
            // Both skill types share one text layout: localized title, cooldown line, then
            // localized description.
            case EShopItemType.Skill:
            case EShopItemType.SkillPassive:
                Skill sk = Singleton<StaticDataManager>.instance.getSkill(item.itemId);
                if (sk.ByteBuffer != null)
                {
                    System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                    stringBuilder.Append(Singleton<StaticDataManager>.instance.GetLocalizationText(sk.Title));
                    stringBuilder.Append("\nCD:");
                    // Integer division drops the remainder, so a Cd of 2500 prints "CD:2S".
                    stringBuilder.Append(sk.Cd / 1000);
                    stringBuilder.Append("S\n");
                    stringBuilder.Append(Singleton<StaticDataManager>.instance.GetLocalizationText(sk.Describe));
                    return stringBuilder.ToString();
                }
                break;
            default:
                return string.Empty;
        }
        return string.Empty;
    }

    /// <summary>
    /// For an item the player owns, rid serves as both id and itemId, and no prices are set. count
    /// comes from the matching owned dictionary; skills and agents get text and icon but keep count
    /// 0.
    /// </summary>
    public void Adapt(int rid, int itemType)
    {
        id = rid;
        itemId = rid;
        type = itemType;
        count = 0;
        // The player model is fetched once and used by whichever branch runs.
        PlayerPM playerPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
        if (type == (int)EShopItemType.ParachuteBase)
        {
            if (Singleton<StaticDataManager>.instance.parachuteBaseInfoMap.TryGetValue(itemId, out ParachuteBaseInfo m))
            {
                titleId = m.Title;
                descId = m.Overview;
                // ContainsKey guards the indexer, which would throw on a missing key; count stays
                // 0 when the player has none.
                if (playerPM.playerOwnedParachuteBase.ContainsKey(itemId))
                {
                    count = playerPM.playerOwnedParachuteBase[itemId];
                }
                if (m.Art != null)
                {
                    sprite = UISpriteUtility.GetSprite(m.Art.Value.Icon);
                }

            }
        }
        else if (type == (int)EShopItemType.Parachute)
        {
            if (Singleton<StaticDataManager>.instance.parachuteInfoMap.TryGetValue(itemId, out ParachuteInfo m))
            {
                titleId = m.Title;
                descId = m.Overview;
                if (playerPM.playerOwnedParachute.ContainsKey(itemId))
                {
                    count = playerPM.playerOwnedParachute[itemId];
                }
                if (m.Art != null)
                {
                    sprite = UISpriteUtility.GetSprite(m.Art.Value.Icon);
                }

            }
        }
        else if (type == (int)EShopItemType.Hat)
        {

            HatInfo m = Singleton<StaticDataManager>.instance.getHatInfo(itemId);
            if (m.ByteBuffer != null)
            {
                titleId = m.Title;
                descId = m.Overview;
                if (playerPM.ownedHat.ContainsKey(itemId))
                {
                    count = playerPM.ownedHat[itemId];
                }
                if (m.Art != null)
                {
                    sprite = UISpriteUtility.GetSprite(m.Art.Value.Icon);
                }
            }

        }
        else if (type == (int)EShopItemType.BackPack)
        {
            BackpackInfo m = Singleton<StaticDataManager>.instance.getBackPackInfo(itemId);
            if (m.ByteBuffer != null)
            {
                titleId = m.Title;
                descId = m.Overview;
                if (playerPM.ownedBackpack.ContainsKey(itemId))
                {
                    count = playerPM.ownedBackpack[itemId];
                }
                if (m.Art != null)
                {
                    sprite = UISpriteUtility.GetSprite(m.Art.Value.Icon);
                }
            }

        }
        else if (type == (int)EShopItemType.Skill || type == (int)EShopItemType.SkillPassive)
        {
            Skill m = Singleton<StaticDataManager>.instance.getSkill(itemId);
            if (m.ByteBuffer != null)
            {
                titleId = m.Title;
                descId = m.Describe;
                sprite = UISpriteUtility.GetSprite(m.Icon);
            }
        }
        else if (type == (int)EShopItemType.Agent)
        {
            Agent m = Singleton<StaticDataManager>.instance.getAgent(itemId);
            if (m.ByteBuffer != null)
            {
                if (m.Art != null && m.Art.Value.ByteBuffer != null)
                {
                    titleId = m.Art.Value.Title;
                    descId = m.Art.Value.Describe;
                    sprite = UISpriteUtility.GetSprite(m.Art.Value.IconL);
                }
            }
        }
        // Marked owned even when the static lookup found nothing.
        isOwned = true;
    }
    /// <summary>
    /// Returns the stored count from the owned dictionary matching the type: parachute base,
    /// parachute, hat or backpack. Other types, or an item missing from its dictionary, give 1.
    /// </summary>
    public int GetItemNum(int itemID, int itemType)
    {
        PlayerPM playerPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
        if (type == (int)EShopItemType.ParachuteBase)
        {
            if (playerPM.playerOwnedParachuteBase.ContainsKey(itemId))
            {
                return playerPM.playerOwnedParachuteBase[itemId];
            }
        }
        else if (type == (int)EShopItemType.Parachute)
        {
            if (playerPM.playerOwnedParachute.ContainsKey(itemId))
            {
                return playerPM.playerOwnedParachute[itemId];
            }
        }
        else if (type == (int)EShopItemType.Hat)
        {
            if (playerPM.ownedHat.ContainsKey(itemId))
            {
                return playerPM.ownedHat[itemId];
            }
        }
        else if (type == (int)EShopItemType.BackPack)
        {
            if (playerPM.ownedBackpack.ContainsKey(itemId))
            {
                return playerPM.ownedBackpack[itemId];
            }
        }
        return 1;
    }
    /// <summary>
    /// Other fields keep their values until the next Adapt overwrites them.
    /// </summary>
    public override void OnRelease()
    {
        isEquiped = false;
        cash1 = -1;
        cash2 = -1;
        sprite = null;
        return;
    }
}
