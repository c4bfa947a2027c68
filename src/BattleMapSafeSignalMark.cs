/*
 * Shows one shared safe-zone signal, with no per-player filtering. Every draw event shows the mark
 * and stores posScale. Update repositions it each frame: first the x from roolContext, then the
 * full position from mapConfig. When both exist, the mapConfig result wins.
 */
using Chiji.Gameplay.Utilities;
using UnityEngine;

public class BattleMapSafeSignalMark : BattleMapBaseSignalMark
{
    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<Vector2>(EventID.BattleMap_SafeSignal_Draw, OnSafeSignalDraw);

        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<Vector2>(EventID.BattleMap_SafeSignal_Draw, OnSafeSignalDraw);

        base.RemoveListener();
    }

    private void OnSafeSignalDraw(Vector2 posScale)
    {
        SetActive(true);
        this.posScale = posScale;

        if (roolContext != null)
        {
            // Only x is replaced; y keeps its current anchored value.
            rectTrans.anchoredPosition = new Vector2(LimitByRoolContext(), rectTrans.anchoredPosition.y);
        }
    }

    private void Update()
    {
        if (roolContext != null)
        {
            rectTrans.anchoredPosition = new Vector2(LimitByRoolContext(), rectTrans.anchoredPosition.y);
        }
        if (mapConfig != null)
        {
            if (mapConfig.mapType == EMapType.HalfMap)
            {
                rectTrans.anchoredPosition = LimitByMapConfig();
            }
            else
            {
                rectTrans.anchoredPosition = new Vector2(mapConfig.initSize.x * posScale.x, mapConfig.initSize.y * posScale.y);
            }
        }
    }
}
