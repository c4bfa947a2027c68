/*
 * Shows a parachute height cursor and a vertical speed readout for the entity the battle camera
 * follows. Both are recomputed every frame and skipped while no entity is attached.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Entity;
using Chiji.Game;
using Chiji.Game.Data;

public class ParachuteSpeedBar : UIComponent
{
    private enum EWidget
    {
        Cursor,
        SpeedText,
        Bar,
    }

    private float parachutingHeight = 1f;
    private float curHeight = 1f;

    private RectTransform cursorTrans;
    private Text speedText;
    private RaycastHit hit;
    private float barLength;

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        cursorTrans = inventory.GetComponent<RectTransform>((int)EWidget.Cursor);
        speedText = inventory.GetComponent<Text>((int)EWidget.SpeedText);
        RectTransform barTrans = inventory.GetComponent<RectTransform>((int)EWidget.Bar);

        parachutingHeight = Singleton<StaticDataManager>.instance.GetFightSceneConfig().ParachutingHeight;
        barLength = barTrans.rect.height;
        return base.Init();
    }

    void Update()
    {
        var entity = Singleton<CameraSystem>.instance.battleCamera.AttachedEntity;
        if(entity == null) { return; }

        //height
        if(Physics.Raycast(entity.playerController.footPosition, -Vector3.up, out hit, Mathf.Infinity, LayerMaskCache.GetLayerMask(ELayerMaskType.ObjectHit)))
        {
            // The cursor shows height above ground as a share of the span from the ground to
            // ParachutingHeight; a foot at 300, ground at 100 and a height of 500 give half the
            // bar. If the ray misses, the cursor keeps its last position.
            cursorTrans.anchoredPosition = new Vector2(
                cursorTrans.anchoredPosition.x,
                (entity.playerController.footPosition.y - hit.point.y) / (parachutingHeight - hit.point.y) * barLength);
        }

        //speed
        int speed = (int)Mathf.Abs(((CtiAbstractActivity)entity.entityActivity).currentVelocity.y * 3.6f);
        speedText.text = Singleton<NumericStringManager>.instance.GetNumber(speed);
    }
}
