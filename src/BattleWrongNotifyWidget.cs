/*
 * Shows battle warnings and pickup messages as pooled text notices. BattleWrongNotifyInfo fills
 * its string and color from localized templates and item names. BattleWrongNotifyWidget fetches
 * one from the pool for each event, adapts it and passes it to AddInfo. Error codes, whether from
 * events or from the barreleye game system status, go through errorInfoMap, and only entries of
 * Type 0 are shown. Text-ID events and the air-drop event skip that table.
 */
using UnityEngine;
using Chiji.Gameplay.UI;
using Chiji.Game.Data;
using io.dranonix.chiji.fbs;
using Chiji.Gameplay.Utilities;
using Chiji.Network;

/// <summary>
/// Each Adapt method overwrites notifyStr and, on success, notifyColor; the base OnRelease resets
/// only priority and notifyStr, so the color has to be set on every use.
/// </summary>
public class BattleWrongNotifyInfo : NotifyCellInfo
{
    private const int PickStrId = 16116;
    private const int PickCountStrId = 16112;
    private const int ChangeStrId = 16113;
    private const int CompoStrId = 16114;

    public Color notifyColor;

    public void AdaptPick(int itemRid, int itemCount)
    {
        var itemInfo = Singleton<ItemDataManager>.instance.GetItem(itemRid);
        if (itemInfo != null)
        {
            notifyColor = Color.white;

            // Counts above one use the template that also shows the count, so 3 items gives the
            // item name plus the number from NumericStringManager; a count of 1 or less shows only
            // the name.
            if (itemCount > 1)
            {
                notifyStr = string.Format(
                    Singleton<StaticDataManager>.instance.GetLocalizationText(PickCountStrId),
                    itemInfo.msName,
                    Singleton<NumericStringManager>.instance.GetNumber(itemCount));
            }
            else
            {
                notifyStr = string.Format(
                    Singleton<StaticDataManager>.instance.GetLocalizationText(PickStrId),
                    itemInfo.msName);
            }
        }
        else
        {
            // Only logs; notifyStr and notifyColor are left unchanged.
            Debug.LogError("Error On AdaptPick " + itemRid + ", " + itemCount);
        }
    }

    public void AdaptChange(int srcRid, int tarRid)
    {
        var srcInfo = Singleton<ItemDataManager>.instance.GetItem(srcRid);
        var tarInfo = Singleton<ItemDataManager>.instance.GetItem(tarRid);
        if (srcInfo != null && tarInfo != null)
        {
            notifyColor = Color.white;
            // The target item's name fills the first placeholder and the source item's name fills
            // the second.
            notifyStr = string.Format(
                Singleton<StaticDataManager>.instance.GetLocalizationText(ChangeStrId),
                tarInfo.msName,
                srcInfo.msName);
        }
        else
        {
            Debug.LogError("Error On AdaptChange " + srcRid + ", " + tarRid);
        }
    }

    public void AdaptCompo(int weaponRid, int compoRid)
    {
        var weaponInfo = Singleton<ItemDataManager>.instance.GetItem(weaponRid);
        var compoInfo = Singleton<ItemDataManager>.instance.GetItem(compoRid);
        if (weaponInfo != null && compoInfo != null)
        {
            notifyColor = Color.white;
            notifyStr = string.Format(
                Singleton<StaticDataManager>.instance.GetLocalizationText(CompoStrId),
                weaponInfo.msName,
                compoInfo.msName);
        }
        else
        {
            Debug.LogError("Error On AdaptCompo " + weaponRid + ", " + compoRid);
        }
    }

    public void AdaptScene(int textId)
    {
        notifyColor = Color.white;
        notifyStr = Singleton<StaticDataManager>.instance.GetLocalizationText(textId);
    }

    /// <summary>
    /// Error notices are the only ones drawn red, and the text ID is used directly as a
    /// localization ID.
    /// </summary>
    public void AdaptError(int textId)
    {
        notifyColor = Color.red;
        notifyStr = Singleton<StaticDataManager>.instance.GetLocalizationText(textId);
    }
}

public class BattleWrongNotifyWidget : NotifyWidget<SimpleNotifyCell, BattleWrongNotifyInfo>
{
    private const int airDropId = 16027;
    protected override void RegisterListener()
    {
        Singleton<EventManager>.instance.RegisterListener<int>(EventID.BattleWrongNotify,OnWrongNotify);
        Singleton<EventManager>.instance.RegisterListener<int>(EventID.BattleWrongTextNotify, OnWrongTextNotify);
        Singleton<EventManager>.instance.RegisterListener<int,Vector2>(EventID.BattleMap_AirDrop_Draw, OnAirDropDraw);

        Singleton<ProxyModelManager>.instance.barreleyeProxyModelHandler().eventHandlers[1002].BubbleEventHandler += OnErrorUpdate;
    }

    protected override void RemoveListener()
    {
        Singleton<EventManager>.instance.RemoveListener<int>(EventID.BattleWrongNotify, OnWrongNotify);
        Singleton<EventManager>.instance.RemoveListener<int>(EventID.BattleWrongTextNotify, OnWrongTextNotify);
        Singleton<EventManager>.instance.RemoveListener<int, Vector2>(EventID.BattleMap_AirDrop_Draw, OnAirDropDraw);

        Singleton<ProxyModelManager>.instance.barreleyeProxyModelHandler().eventHandlers[1002].BubbleEventHandler -= OnErrorUpdate;
    }

    /// <summary>
    /// The drop's uid and position are ignored, so every drop shows the same white scene text.
    /// </summary>
    void OnAirDropDraw(int uid,Vector2 pos)
    {
        var info = Singleton<SmartReferencePool>.instance.Fetch<BattleWrongNotifyInfo>();
        info.AdaptScene(airDropId);
        AddInfo(info);
    }

    void OnErrorUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        // The status is read from the game system model, not from the event, so the notice
        // reflects the model's state at the moment the bubble event fires.
        var status = Singleton<ProxyModelManager>.instance.barreleyeProxyModelHandler().GameSystemPM().status;
        ErrorInfo tableInfo;
        // Codes missing from errorInfoMap, or with a Type other than 0, are dropped without a
        // notice.
        if (Singleton<StaticDataManager>.instance.errorInfoMap.TryGetValue(status, out tableInfo) && tableInfo.Type == 0)
        {
            BattleWrongNotifyInfo info = Singleton<SmartReferencePool>.instance.Fetch<BattleWrongNotifyInfo>();
            info.AdaptError(tableInfo.TextId);
            AddInfo(info);
        }
    }

    void OnWrongNotify(int id)
    {
        ErrorInfo tableInfo;
        if (Singleton<StaticDataManager>.instance.errorInfoMap.TryGetValue(id, out tableInfo) && tableInfo.Type == 0)
        {
            BattleWrongNotifyInfo info = Singleton<SmartReferencePool>.instance.Fetch<BattleWrongNotifyInfo>();
            info.AdaptError(tableInfo.TextId);
            AddInfo(info);
        }
    }

    /// <summary>
    /// Unlike OnWrongNotify, the id here is a localization text ID and no table check is made.
    /// </summary>
    void OnWrongTextNotify(int id)
    {
        BattleWrongNotifyInfo info = Singleton<SmartReferencePool>.instance.Fetch<BattleWrongNotifyInfo>();
        info.AdaptError(id);
        AddInfo(info);
    }
}
