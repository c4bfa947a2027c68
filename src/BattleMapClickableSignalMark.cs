/*
 * Teammate signal mark shown when a BattleMap_ClickableSignal_Draw event arrives for its player.
 * It is placed by map type: clamped to the mask on a minimap, placed directly on a big map, or set
 * along the roll strip when there is no config. On the big map a click broadcasts
 * BattleMap_ClickableSignal_TryClick, and only the host's own mark takes raycasts.
 */
using Chiji.Game.Player;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;
using UnityEngine.UI;

public class BattleMapClickableSignalMark : BattleMapBaseSignalMark
{
    private enum EWidget
    {
        Btn = 0,
    }

    private Image image;

    protected override bool Init()
    {
        var inv = GetComponent<GameObjectInventory>();
        image = inv.GetComponent<Image>((int)EWidget.Btn, false);
        // The click handler is attached only on big maps; with a null config or a minimap the
        // image does not react to clicks.
        if (mapConfig != null&& mapConfig.mapType == EMapType.BigMap)
        {
            var go = image.gameObject;
            UIEventListener.Get(go).SetEvent(UIEventType.PointerClick, OnClicked);
        }
        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<int, Vector2>(EventID.BattleMap_ClickableSignal_Draw, OnSignalDraw);
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<int, Vector2>(EventID.BattleMap_ClickableSignal_Draw, OnSignalDraw);
        base.RemoveListener();
    }

    private void OnSignalDraw(int playerId, Vector2 posScale)
    {
        if (playerId != this.playerId)
        {
            return;
        }
        this.posScale = posScale;
        // A negative coordinate hides the mark instead of drawing it.
        if (posScale.x < 0 || posScale.y < 0)
        {
            //队友还没开光雷暴
            SetActive(false);
        }
        else
        {
            //绘制
            SetActive(true);
            if (mapConfig!=null)
            {
                if (mapConfig.mapType == EMapType.MiniMap)
                {
                    rectTrans.anchoredPosition = LimitByMapConfig();
                }
                else
                {
                    // The big map needs no clamp: the offset is initSize times posScale.
                    rectTrans.anchoredPosition = new Vector2(mapConfig.initSize.x * posScale.x, mapConfig.initSize.y * posScale.y);
                }
            }
            else if(roolContext != null)
            {
                rectTrans.anchoredPosition = new Vector2(LimitByRoolContext(), rectTrans.anchoredPosition.y);
            }
            
        }
    }

    //为了实时变化得放在update里
    private void Update()
    {
        if (mapConfig != null)
        {
            if (mapConfig.mapType == EMapType.MiniMap)
            {
                rectTrans.anchoredPosition = LimitByMapConfig();
            }
        }
        else if (roolContext != null)
        {
            rectTrans.anchoredPosition = new Vector2(LimitByRoolContext(), rectTrans.anchoredPosition.y);
        }
    }

    private void OnClicked(UIEvent obj)
    {
        EventManager.instance.BroadCast(EventID.BattleMap_ClickableSignal_TryClick);
    }

    /// <summary>
    /// Needs image, which Init sets. The colour comes from TeamMemberColor when index is in range,
    /// and the mark stays hidden until a draw event arrives.
    /// </summary>
    protected override void OnPlayerUpdate()
    {
        if (mapConfig != null && mapConfig.mapType == EMapType.BigMap)
        {
            image.raycastTarget = playerId == CtiPlayerManager.instance.HostPlayerID;
        }
        if (index >= 0 && index < GlobalDefine.TeamMemberColor.Length)
        {
            image.color = GlobalDefine.TeamMemberColor[index];
        }
        SetActive(false);
        base.OnPlayerUpdate();
    }
}
