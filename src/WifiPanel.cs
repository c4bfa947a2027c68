/*
 * Network indicator that shows one of three icons chosen by lobby ping and rechecks the ping every
 * REFRESS_TIME seconds.
 */
using Chiji.Network;
using UnityEngine;

public class WifiPanel : UIBase<WifiPanel>
{
    /// <summary>
    /// The values both index the inventory and name the three display states.
    /// </summary>
    public enum EWidget
    {
        High,
        Mid,
        Low
    }

    private GameObject low;
    private GameObject mid;
    private GameObject high;

    private const float REFRESS_TIME = 3f;

    protected override void SetUIObject()
    {
        low = inventory.Get((int)EWidget.Low);
        mid = inventory.Get((int)EWidget.Mid);
        high = inventory.Get((int)EWidget.High);
        UpdateState();
        base.SetUIObject();
    }

    private void SetState(EWidget state)
    {
        switch (state)
        {
            case EWidget.Low:
                low.SetActive(true);
                mid.SetActive(false);
                high.SetActive(false);
                break;
            case EWidget.Mid:
                low.SetActive(false);
                mid.SetActive(true);
                high.SetActive(false);
                break;
            case EWidget.High:
                low.SetActive(false);
                mid.SetActive(false);
                high.SetActive(true);
                break;
            default:
                break;
        }
    }

    private void UpdateState()
    {
        // The ping is truncated to int. Up to 100 shows High, 101 to 200 shows Mid and anything
        // above shows Low, so a ping of 150 gives Mid.
        int ping = (int)CtiLobbyClient.instance.ping;

        if (ping <= 100)
        {
            SetState(EWidget.High);
        }
        else if (ping <= 200)
        {
            SetState(EWidget.Mid);
        }
        else
        {
            SetState(EWidget.Low);
        }

        // Invoke by method name reschedules this method, so the check repeats every 3 seconds
        // after SetUIObject first calls it. Renaming the method would break the loop.
        Invoke("UpdateState", REFRESS_TIME);
    }
}
