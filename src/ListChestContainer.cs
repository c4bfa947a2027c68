/*
 * Holds ListChest elements and a static sprite cache keyed by chest rid; InitContainer creates the
 * cache and ClearConitainer drops it.
 */
using System.Collections.Generic;
using SA.Common.Pattern;
using UnityEngine;

public class ListChestContainer : TemplateForContainer<ListChestContainer, ListChest>, IContainerManager {

    private static Dictionary<int, Sprite> chestSprite;

    public override void InitContainer()
    {
        chestSprite = new Dictionary<int, Sprite>();
        base.InitContainer();
    }

    public override void ClearConitainer()
    {
        if (chestSprite != null)
        {
            chestSprite.Clear();
            chestSprite = null;
        }
        base.ClearConitainer();
    }

    /// <summary>
    /// Works only between InitContainer and ClearConitainer, since the cache is null outside them.
    /// On a miss it loads the icon prefab named in static data and caches its SpriteRenderer
    /// sprite. Failed loads return null and are not cached, so they are retried.
    /// </summary>
    public static Sprite GetChestSprite(int rid)
    {
        if (chestSprite.ContainsKey(rid))
            return chestSprite[rid];

        string path = Singleton<Chiji.Game.Data.StaticDataManager>.GetInstance().getChestInfo(rid).Icon;

        GameObject img = Singleton<SA.Common.ResourceManager>.instance.GetPrefab(path, false);
        if (img != null)
        {
            SpriteRenderer sr = img.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                chestSprite.Add(rid, sr.sprite);
                return sr.sprite;
            }
        }
        return null;
    }
}
