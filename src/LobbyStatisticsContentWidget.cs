/*
 * Hosts the rank panel and the statistics panel in one content area and switches between them by
 * index.
 */
using Chiji.Gameplay;
using Chiji.Gameplay.UI;
using UnityEngine;

public class LobbyStatisticsContentWidget : UIComponent
{
    enum EWidget
    {
        Rank,
        Statistics,

        Count,
    }

    UIComponent[] components = new UIComponent[(int) EWidget.Count];

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();

        components[(int) EWidget.Rank] = inventory.AddComponent<LobbyRankPanel>((int) EWidget.Rank);
        components[(int) EWidget.Rank].Initialize(m_window);
        components[(int) EWidget.Statistics] = inventory.AddComponent<AnalysisPanel>((int) EWidget.Statistics);
        components[(int) EWidget.Statistics].Initialize(m_window);

        return base.Init();
    }

    /// <summary>
    /// Only the child whose position equals the value is shown and all others are hidden; any value
    /// outside the range hides every child.
    /// </summary>
    public int Index
    {
        set
        {
            for (int i = 0; i < components.Length; i++)
            {
                components[i].SetActive(value == i);
            }
        }
    }

    /// <summary>
    /// Showing activates the rank panel only; hiding hides both children before the container
    /// itself.
    /// </summary>
    public override void SetActive(bool isActive)
    {
        if (isActive)
        {
            components[(int) EWidget.Rank].SetActive(true);
        }
        else
        {
            for (int i = 0; i < components.Length; i++)
            {
                components[i].SetActive(false);
            }
        }

        base.SetActive(isActive);
    }
}
