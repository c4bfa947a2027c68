/*
 * Makes a click target that cycles an index through 0 to range - 1 and shows only the inventory
 * child at that index. For example, with a range of 3, clicks go 0, 1, 2, 0. IgnoreOnce swallows
 * the next click, and outside listeners get value changes through RegisterListener.
 */
using UnityEngine;
using Chiji.Gameplay.Utilities;
using Chiji.Gameplay.UI;

public class MultiToggle : UIComponent
{
    private GameObjectInventory inventory;
    private bool ignoreTrigger = false;

    private ListenedValue<int> index = new ListenedValue<int>();
    public int Value
    {
        get
        {
            return index.Value;
        }
        set
        {
            index.Value = value;
        }
    }
    private int range = 2;

    protected override bool Init()
    {
        index.OnValueChanged += OnValueChanged;
        inventory = GetComponent<GameObjectInventory>();
        // Every state object starts hidden.
        for(int i=0;i < inventory.Count;i++)
        {
            inventory.Get(i).SetActiveSafely(false);
        }
        UIEventListener.Get(gameObject).SetEvent(Chiji.Gameplay.UI.UIEventType.PointerClick, OnClick);
        return base.Init();
    }
    
    private void OnClick(Chiji.Gameplay.UI.UIEvent e)
    {
        if (ignoreTrigger)
        {
            ignoreTrigger = false;
            return;
        }
        // Wraps back to 0 once the next value would reach range.
        if (Value + 1 >= range)
        {
            Value = 0;
        }
        else
        {
            Value = Value + 1;
        }
    }

    public void IgnoreOnce()
    {
        ignoreTrigger = true;
    }

    public void SetRange(int range)
    {
        this.range = range;
    }

    /// <summary>
    /// The caller owns this subscription; Close removes only the internal handler.
    /// </summary>
    public void RegisterListener(System.Action<int, int> ValueChanged)
    {
        index.OnValueChanged += ValueChanged;
    }

    public void RemoveListener(System.Action<int, int> ValueChanged)
    {
        index.OnValueChanged -= ValueChanged;
    }

    /// <summary>
    /// Hides the child at the first argument and shows the one at the second, so only one state
    /// object stays visible.
    /// </summary>
    private void OnValueChanged(int pre, int cur)
    {
        inventory.Get(pre).SetActiveSafely(false);
        inventory.Get(cur).SetActiveSafely(true);
    }

    public override void Close()
    {
        index.OnValueChanged -= OnValueChanged;
        base.Close();
    }
}
