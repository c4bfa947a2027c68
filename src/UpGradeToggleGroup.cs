/*
 * Toggle group for the upgrade tabs. It ignores clicks while any cell animation is still running,
 * plays the switch animations, and broadcasts UpGradeSelectedNext with the new index, which
 * UpGradePanel uses to change tabs.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;
using UnityEngine.UI;

public class UpGradeToggleGroup : ToggleGroup<TogglePanel, UpGradeToggleGroup>
{

    protected override void SetEventID(EventID id)
    {
        // The field is always set to UpGradeSelected, whatever id is passed, though the base call
        // still receives the original argument.
        this.id = EventID.UpGradeSelected;
        base.SetEventID(id);
    }

    protected override void SetSelected(int index)
    {
        if (isAllAnimaEnd())
        {
            // Clicking the already selected cell does nothing: no animation and no broadcast.
            if (selected == cells[index]) { return; }

            if (selected != null)
            {
                selected.anima.ToggleAnima(false);
            }
            base.SetSelected(index);
            Singleton<EventManager>.instance.BroadCast<int>(EventID.UpGradeSelectedNext, index);
            this.selected.anima.ToggleAnima(true);
        }
    }

    public bool isAllAnimaEnd()
    {
        // Returns true only when every cell reports isEnd; an empty cell list gives true.
        bool pause = true;
        for (int i = 0; i < this.cells.Count; i++)
        {
            if (!this.cells[i].anima.isEnd) { pause = false; }
        }
        return pause;
    }
}
