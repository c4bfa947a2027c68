/*
 * Makes one message box button that shows localized text and reports clicks by its own index. The
 * MsgBox_Btn_Clicked broadcast carries that index to MessageBox, which uses it to choose the
 * callback.
 */
using UnityEngine;
using Chiji.Gameplay.UI;

public class MessageButton : UIComponent
{
    private enum EWidget
    {
        Text,
    }

    private LocalizationText text;
    private int index;

    public int TextId
    {
        set
        {
            text.Id = value;
        }
    }

    /// <summary>
    /// The index is fixed here and must match the button's position in MessageButtonGroup.
    /// </summary>
    public void Initialize(UIWindow window, int i)
    {
        Initialize(window);
        index = i;
    }

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        text = inventory.GetComponent<LocalizationText>((int)EWidget.Text);
        text.Initialize(m_window);
        UIEventListener.Get(gameObject).SetEvent(UIEventType.PointerClick, OnClicked);
        return base.Init();
    }

    private void OnClicked(UIEvent e)
    {
        Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.BroadCast<int>(Chiji.Gameplay.Utilities.EventID.MsgBox_Btn_Clicked, index);
    }
}
