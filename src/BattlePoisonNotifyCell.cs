/*
 * Shows a poison or scene message line, with an optional danger background stretched to the text's
 * rendered width.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattlePoisonNotifyCell : NotifyCell
{
  private Text notifyText;
  private RectTransform dangerBgTrans;
  private RectTransform textTrans;

  protected override bool Init()
  {
    GameObjectInventory component = this.GetComponent<GameObjectInventory>();
    // Inventory index 0 supplies both the Text and its RectTransform; index 1 supplies the
    // background.
    this.notifyText = component.GetComponent<Text>(0, false);
    this.textTrans = component.GetComponent<RectTransform>(0, false);
    this.dangerBgTrans = component.GetComponent<RectTransform>(1, false);
    return base.Init();
  }

  protected override void OnInfoUpdate()
  {
    BattlePoisonNotifyInfo info = this.baseInfo as BattlePoisonNotifyInfo;
    this.notifyText.text = info.notifyStr;
    this.dangerBgTrans.SetActiveSafely(info.showBg);
  }

  protected override void OnStartNotify()
  {
    // Forces a layout pass so rect.width reflects the new text, not the previous message, before
    // the background is sized.
    LayoutRebuilder.ForceRebuildLayoutImmediate(this.textTrans);
    // The background width is the text width plus 150 and its height is kept; for example, text
    // 300 wide gives a background 450 wide.
    this.dangerBgTrans.sizeDelta = new Vector2(this.textTrans.rect.width + 150f, this.dangerBgTrans.sizeDelta.y);
    base.OnStartNotify();
  }

  private enum EWidget
  {
    NotifyText,
    DangerBgTrans,
  }
}
