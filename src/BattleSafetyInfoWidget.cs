/*
 * Draws the safe-zone status bar: a fill set from poiRate, a cursor positioned from the safe, poi
 * and start distances, and a time label. StopShrinking begins a wait of a given length, which
 * UpdateLogic counts down, firing scene notices at 60 and 10 seconds. When the wait runs out,
 * UpdateLogic switches the label to the shrinking text through StartShrinking. SetDist is called
 * separately to update the fill and the cursor.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji;
using UnityEngine;
using UnityEngine.UI;
using Chiji.Game.Player;

public class BattleSafetyInfoWidget : UIComponent
{
    const int shrinkingId = 16049;

    enum EWidget
    {
        PoiBarImage,
        Cursor,
        TimeText,
    }

    Image poiBar;
    Image cursorImage;
    RectTransform cursorTrans;
    LocalizationText timeText;

    bool isStartWait;
    float curTime;
    int preLeftTime;
    /// <summary>
    /// Starting at -1 makes the first SetDist call always write the fill.
    /// </summary>
    float preAmount = -1;
    float parentWidth;

    protected override bool Init()
    {
        GameObjectInventory goInventory = GetComponent<GameObjectInventory>();
        poiBar = goInventory.GetComponent<Image>((int)EWidget.PoiBarImage);
        timeText = goInventory.GetComponent<LocalizationText>((int) EWidget.TimeText);
        cursorImage = goInventory.GetComponent<Image>((int)EWidget.Cursor);
        cursorTrans = goInventory.GetComponent<RectTransform>((int)EWidget.Cursor);
        RectTransform rect = goInventory.GetComponent<RectTransform>((int)EWidget.PoiBarImage);
        parentWidth = rect.rect.width;
        return base.Init();
    }

    public void SetTime (int leftTime)
    {
        // The label is rebuilt only when the whole-second value changes.
        if (leftTime != preLeftTime) {
            preLeftTime = leftTime;
            timeText.Text = NumericStringManager.instance.GetTime(leftTime);
        }
    }

    public void SetDist (float safeDist, float poiDist, float startDist, float poiRate)
    {
        float amount = isStartWait ? 0 : poiRate;
        if (Mathf.Abs(preAmount - amount) > 0.001f) {
            poiBar.fillAmount = amount;
            preAmount = amount;
        }

        // The bar is split at poiRate into a left safePerWidth part and a right poiPerWidth part.
        // With width 200 and poiRate 0.25, safeDist 30 and poiDist 10 place the cursor at 50 + 150
        // * 10 / 40 = 87.5.
        float safePerWidth = parentWidth * poiRate;
        float poiPerWidth = parentWidth - safePerWidth;
        if (safeDist < 0) {
            // A negative safeDist pins the cursor to the right end at half opacity.
            cursorTrans.anchoredPosition = new Vector3(parentWidth, cursorImage.transform.localPosition.y);
            cursorImage.color = new Color(1, 1, 1, 0.5f);
        }
        else if (poiDist > 0) {
            cursorImage.color = Color.white;
            cursorTrans.anchoredPosition = new Vector3(safePerWidth + poiPerWidth * poiDist / (safeDist+poiDist), cursorImage.transform.localPosition.y);
        }
        else {
            // When poiDist is zero or below, the cursor turns red and sits in the left part. With
            // startDist 20 and poiDist -20 it lands at 50 * 20 / 40 = 25, and a negative startDist
            // pins it to 0.
            cursorImage.color = Color.red;
            if (startDist < 0) {
                cursorTrans.anchoredPosition = new Vector3(0, cursorImage.transform.localPosition.y);
            } 
            else {
                cursorTrans.anchoredPosition = new Vector3(safePerWidth * startDist / (startDist - poiDist), cursorImage.transform.localPosition.y);
            }
        }
    }

    public void StopShrinking (float time)
    {
        curTime = time;
        isStartWait = true;
        poiBar.fillAmount = 0;

    }

    public void StartShrinking (  )
    {
        poiBar.fillAmount = 0;
        isStartWait = false;
        timeText.Id = shrinkingId;
    }

    public void UpdateLogic(float deltaTime)
    {
        if (isStartWait) {
            // Each notice fires only on the call that crosses its threshold: curTime 60.01 with
            // deltaTime 0.02 fires notice 0 once.
            if (curTime > 60f && curTime - deltaTime <= 60f) {
                EventManager.instance.BroadCast<int>(EventID.BattleSceneNotify, 0);
            }
            if (curTime > 10f && curTime - deltaTime <= 10f) {
                EventManager.instance.BroadCast<int>(EventID.BattleSceneNotify, 1);
            }

            curTime-= deltaTime;
            SetTime((int)curTime);
            if (curTime < 0) {
                // The label switches to text id shrinkingId. Later SetDist calls show poiRate in
                // the fill again, because isStartWait is now false.
                StartShrinking ();
            }
        }
    }
}
