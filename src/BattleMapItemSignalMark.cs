/*
 * Shows an item icon pinned by one player, and hides it after ShowTime seconds. A draw event for
 * this player sets the icon from rid, places the mark from posScale, and restarts the timer that
 * UpdateFloat advances. On the half map, Update re-clamps the position every frame.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;
using UnityEngine.UI;

public class BattleMapItemSignalMark : BattleMapBaseSignalMark, IUpdatable
{
    private enum EWidget
    {
        BgImage,
        IconImage,
    }

    private const float ShowTime = 60.0f;
    private Image   bgImage;
    private Image   iconImage;
    private float   curTime;
    private bool    isStart;

    protected override bool Init()
    {
        var goi = GetComponent<GameObjectInventory>();

        iconImage  = goi.GetComponent<Image>((int)EWidget.IconImage);
        bgImage    = goi.GetComponent<Image>((int)EWidget.BgImage);

        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<int, Vector2, int>(EventID.BattleMap_ItemSignal_Draw, OnSignalDraw);

        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<int, Vector2, int>(EventID.BattleMap_ItemSignal_Draw, OnSignalDraw);

        base.RemoveListener();
    }

    private void OnSignalDraw(int playerId, Vector2 posScale, int rid)
    {
        if (playerId == this.playerId)
        {
            this.posScale = posScale;

            // A negative coordinate means the signal is cleared, so the mark is hidden and the
            // timer is not restarted.
            if (posScale.x < 0.0f || posScale.y < 0.0f)
            {
                SetActive(false);
            }
            else
            {
                SetActive(true);
                curTime = 0;
                isStart = true;
                iconImage.sprite = UISpriteUtility.GetItemIconSprite(rid);

                if (mapConfig != null)
                {
                    rectTrans.anchoredPosition = new Vector2(mapConfig.initSize.x * posScale.x, mapConfig.initSize.y * posScale.y);
                }
            }
        }
    }

    protected override void OnPlayerUpdate()
    {
        SetActive(false);

        if (index >= 0 && index < GlobalDefine.TeamMemberColor.Length)
        {
            // Adds about 0.67 to every channel with no clamping, so red (1,0,0,1) becomes about
            // (1.67,0.67,0.67,1.67), a lighter tint; indexes outside the table keep the old color.
            bgImage.color = GlobalDefine.TeamMemberColor[index] + Color.white * 2.0f / 3.0f;
        }

        base.OnPlayerUpdate();
    }

    public void UpdateFloat(float deltaTime)
    {
        if (isStart)
        {
            curTime += deltaTime;

            if (curTime > ShowTime)
            {
                isStart = false;
                SetActive(false);
            }
        }
    }

    private void Update()
    {
        if (mapConfig != null && mapConfig.mapType == EMapType.HalfMap)
        {
            rectTrans.anchoredPosition = LimitByMapConfig();
        }
    }
}
