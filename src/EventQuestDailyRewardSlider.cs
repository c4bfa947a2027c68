/*
 * Draws the daily-activity progress bar with one marker per reward tier. Init makes an ActiveCell
 * for each child of the circle root, in sibling order. Set binds the markers to reward infos by
 * index, and each marker highlights itself whenever its info's state leaves NotYet.
 * EventQuestDailyRewardWidget computes the bar fraction and writes it through Value.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;
using UnityEngine.UI;

public class EventQuestDailyRewardSlider : UIComponent
{
    enum EWidget
    {
        LineImage,
        CircleRoot,
    }

    private Image lineImage;

    private ActiveCell[] cells;

    /// <summary>
    /// Write-only, and values are clamped, e.g. 1.25 fills the line fully and -0.1 empties it.
    /// </summary>
    public float Value
    {
        set {
            lineImage.fillAmount = Mathf.Clamp01(value);
        }
    }

    protected override bool Init()
    {
        GameObjectInventory gameObjectInventory = GetComponent<GameObjectInventory>();

        lineImage = gameObjectInventory.GetComponent<Image>((int) EWidget.LineImage);
        GameObject circleRoot = gameObjectInventory.Get((int) EWidget.CircleRoot);
        int childCount = circleRoot.transform.childCount;

        cells = new ActiveCell[childCount];

        for (int i = 0; i < childCount; i++)
        {
            ActiveCell cell = circleRoot.transform.GetChild(i).gameObject.AddComponent<ActiveCell>();
            cell.Initialize(m_window);
            cells[i] = cell;
        }
        return base.Init();
    }

    /// <summary>
    /// Binds cells[i] to infos[i], so infos needs at least as many entries as there are markers,
    /// otherwise this throws IndexOutOfRangeException. Extra infos are ignored. The array is passed
    /// by ref but never replaced.
    /// </summary>
    public void Set(ref EventQuestRewardInfo[] infos)
    {
        for (int i = 0; i < cells.Length; i++)
        {
            cells[i].Set(infos[i]);
        }
    }

    class ActiveCell : UIComponent
    {
        enum EWidget
        {
            Highlight,
            ActiveText,
        }

        private EventQuestRewardInfo info;
        private GameObject highlight;
        private Text activityText;

        protected override bool Init()
        {
            GameObjectInventory gameObjectInventory = GetComponent<GameObjectInventory>();

            highlight = gameObjectInventory.Get((int) EWidget.Highlight);
            activityText = gameObjectInventory.GetComponent<Text>((int)EWidget.ActiveText);
            return base.Init();
        }


        /// <summary>
        /// Paints the current state at once, then subscribes for later changes.
        /// </summary>
        public void Set(EventQuestRewardInfo newInfo)
        {
            ClearInfo();
            
            info = newInfo;
            activityText.text = NumericStringManager.instance.GetNumber(info.activityValue);
            SetState(info.state.Value);
            info.state.OnValueChanged += OnStateChanged;
        }

        private void OnStateChanged(int pre, int cur)
        {
            SetState(cur);
        }

        /// <summary>
        /// Done and Received both show the highlight; only NotYet hides it.
        /// </summary>
        private void SetState(int state)
        {
            highlight.SetActiveSafely(state != (int) ERewardState.NotYet);
        }

        private void ClearInfo()
        {
            if (info != null)
            {
                info.state.OnValueChanged -= OnStateChanged;
            }
        }

        public override void Close()
        {
            ClearInfo();
            base.Close();
        }
    }
}
