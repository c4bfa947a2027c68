/*
 * A panel that starts hidden and hides itself again when its close button is clicked; Init hooks
 * that click before the base Init runs.
 */
namespace Chiji
{
    using Chiji.Gameplay.UI;
    using UnityEngine;

    /// <summary>
    /// 战斗组队快捷喊话面板：喊话按钮打开，关闭按钮或点击外部关闭
    /// </summary>
    public class ShoutPanel : UIComponent
    {
        private enum EWidget
        {
            CloseBtn,
        }

        protected override bool Init()
        {
            var inventory = GetComponent<GameObjectInventory>();
            // The EWidget value is the inventory index, so the enum order must match the
            // inventory's.
            GameObject closeBtn = inventory.Get((int)EWidget.CloseBtn);
            UIEventListener.Get(closeBtn).SetEvent(UIEventType.PointerClick, OnCloseBtnClicked);
            SetActive(false);
            return base.Init();
        }

        private void OnCloseBtnClicked(UIEvent e)
        {
            SetActive(false);
        }
    }
}
