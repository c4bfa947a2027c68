/*
 * Shows a pooled marker for each air drop the battle map announces, then removes it after a fixed
 * time. A draw event turns the drop's scaled position into local coordinates using the map config.
 * It then fetches a marker from the pool, records it by uid in objMap and starts a timer for that
 * uid. An erase event forces that timer out early. Timers advance only through UpdateFloat, and
 * each expiry releases the marker to the pool and drops the uid.
 */
using System.Collections.Generic;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;

/// <summary>
/// 补给航空密码标志框
/// </summary>
public class BattleAirDropSignalWidget : UIComponent, IUpdatable
{
    const int AirDropCapacity = 20;

    SimpleObjPool pool;
    TimerMap timerMap;
    BattleMapConfig config;

    float notifyTime;

    /// <summary>
    /// Keyed by the uid from the draw event. Spawn uses Add, so a uid must time out or be erased
    /// before it can be drawn again, or Add throws.
    /// </summary>
    Dictionary<int, GameObject> objMap = new Dictionary<int, GameObject>(AirDropCapacity);

    public void Initialize(UIWindow window, BattleMapConfig mapConfig)
    {
        this.config = mapConfig;
        Initialize(window);
    }

    protected override bool Init()
    {
        pool = GetComponent<SimpleObjPool>();
        pool.Init(AirDropCapacity, null);

        timerMap = Singleton<SmartReferencePool>.instance.Fetch<TimerMap>(8 * 4, 4);
        timerMap.AutoRemove = true;
        timerMap.OnTimeUp = OnTimeUp;

        notifyTime = Singleton<Chiji.Game.Data.StaticDataManager>.instance.GetFightSceneConfig().AirDropNotifyTime;


        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<int, Vector2>(EventID.BattleMap_AirDrop_Draw, OnAirDropDraw);
        EventManager.instance.RegisterListener<int>(EventID.BattleMap_AirDrop_Erase, OnAirDropErase);
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<int, Vector2>(EventID.BattleMap_AirDrop_Draw, OnAirDropDraw);
        EventManager.instance.RemoveListener<int>(EventID.BattleMap_AirDrop_Erase, OnAirDropErase);
    }

    /// <summary>
    /// posScale is multiplied per axis by the configured initSize; for example initSize (400, 300)
    /// and posScale (0.5, 0.25) put the marker at (200, 75, 0).
    /// </summary>
    private void OnAirDropDraw(int uid, Vector2 posScale)
    {
        float length = config.initSize.x * posScale.x;
        float width = config.initSize.y * posScale.y;

        Spawn(uid, new Vector3(length, width, 0f));
    }

    private void OnAirDropErase(int id)
    {
        timerMap.ForceTimeOut(id);
    }

    /// <summary>
    /// Dictionary.Remove returns false without throwing for a missing id, so a timer whose uid has
    /// no marker simply ends.
    /// </summary>
    private void OnTimeUp(int id)
    {
        GameObject obj;
        if (objMap.TryGetValue(id, out obj))
            pool.Release(obj);

        objMap.Remove(id);
    }

    /// <summary>
    /// Sets x and y to scaleValue and keeps z at 1; it only reaches markers that are on screen at
    /// the time of the call.
    /// </summary>
    public void SetScale(float scaleValue)
    {
        var scale = new Vector3(scaleValue, scaleValue, 1f);

        var e = objMap.GetEnumerator();
        while (e.MoveNext())
        {
            e.Current.Value.transform.localScale = scale;
        }
        e.Dispose();
    }

    private void Spawn(int id, Vector3 pos)
    {
        var obj = pool.FetchObj();
        objMap.Add(id, obj);
        obj.transform.localPosition = pos;
        timerMap.Start(id, notifyTime);
    }

    public void UpdateFloat(float deltaTime)
    {
        timerMap.Update(deltaTime);
    }

    /// <summary>
    /// The timer map is handed back before the base close runs.
    /// </summary>
    public override void Close()
    {
        timerMap.Release();
        base.Close();
    }
}
