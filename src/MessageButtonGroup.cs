/*
 * Makes one MessageButton per inventory slot, in slot order, and shows or labels them to match a
 * message box context.
 */
using Chiji.Gameplay.UI;

public class MessageButtonGroup : UIComponent
{
    /// <summary>
    /// Indexed by the integer value of EMsgBtnType, so that enum's values must stay within 0 to 3.
    /// </summary>
    static readonly int[] textIds = new int[4] { 19057, 19058, 19049, 19050 };

    private MessageButton[] btns;

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        btns = new MessageButton[inventory.Count];
        for(int i=0; i < btns.Length; i++)
        {
            btns[i] = inventory.AddComponent<MessageButton>(i);
            btns[i].Initialize(m_window, i);
        }
        return base.Init();
    }

    /// <summary>
    /// Activates the first N buttons, where N is the number of callbacks, and hides the rest. The
    /// context must not hold more callbacks than there are buttons.
    /// </summary>
    public void SetBtns(MessageBoxContext context)
    {
        for (int i = 0; i < context.btnCallbackList.Count; i++)
        {
            btns[i].SetActive(true);
            btns[i].TextId = textIds[(int)context.btnTypeList[i]];
        }
        for (int i = context.btnCallbackList.Count; i < btns.Length; i++)
        {
            btns[i].SetActive(false);
        }
    }

}
