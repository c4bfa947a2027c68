/*
 * Displays one daily-activity reward box and lets the player claim it. Set binds an
 * EventQuestRewardInfo and listens to its state. The icon tint, highlight and finished mark are
 * repainted only from those state notifications, which follow when EventQuestDailyRewardWidget
 * recomputes states. Clicking the icon of a Done box sends a claim request and opens a waiting
 * panel, which the widget closes when the reward list updates.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using UnityEngine;
using UnityEngine.UI;
using Io.Dranonix.ChijiProtocol.Pb;

public class EventQuestDailyRewardCell : UIComponent 
{
    enum EWidget
    {
        Icon,
        Highlight,
        Finished,
    }

    /// <summary>
    /// Full white for claimable or pending boxes; ReceivedColor halves the alpha to dim claimed
    /// ones.
    /// </summary>
    private static Color NormalColor = Color.white;
    private static Color ReceivedColor = new Color(1, 1, 1, 0.5f);

    private EventQuestRewardInfo info;
    private Image iconImage;
    private GameObject highlight;
    private GameObject receivedObj;


    protected override bool Init()
    {
        GameObjectInventory gameObjectInventory = GetComponent<GameObjectInventory>();

        iconImage = gameObjectInventory.GetComponent<Image>((int) EWidget.Icon);
        highlight = gameObjectInventory.Get((int) EWidget.Highlight);
        receivedObj = gameObjectInventory.Get((int) EWidget.Finished);
        
        UIEventListener.Get(iconImage.gameObject).SetEvent(UIEventType.PointerClick, OnClick);
        return base.Init();
    }

    /// <summary>
    /// Ignores clicks unless the box is Done, so pending and already claimed boxes send no request.
    /// </summary>
    private void OnClick(UIEvent e)
    {
        ERewardState state = (ERewardState) info.state.Value;
        if (state != ERewardState.Done)
        {
            return;
        }

        GetDailyRewardParam param = new GetDailyRewardParam();
        param.RewardRId = info.id;
        Packet packet = Packet.New((ushort) ProtocolId.ProtoGetdailyreward, param);

        CtiLobbyClient.instance.Send(packet);

        WaitingPanel.TryOpen(WaitingID.WaitReceiveDailyReward);
        
        Umeng.Analytics.Event("MissionBoxReward");
    }

    /// <summary>
    /// Does not paint the current state; the visuals follow from the next state change on the new
    /// info.
    /// </summary>
    public void Set(EventQuestRewardInfo newInfo)
    {
        ClearInfo();
        
        info = newInfo;
        info.state.OnValueChanged += OnStateChanged;
    }

    /// <summary>
    /// Done shows the highlight at full colour, Received dims the icon and shows the finished mark,
    /// and NotYet shows plain. Other values change nothing.
    /// </summary>
    private void OnStateChanged(int pre, int cur)
    {
        switch ((ERewardState) cur)
        {
            case ERewardState.Done:
                iconImage.color = NormalColor;
                highlight.SetActiveSafely(true);
                receivedObj.SetActiveSafely(false);
                break;
            case ERewardState.Received:
                iconImage.color = ReceivedColor;
                highlight.SetActiveSafely(false);
                receivedObj.SetActiveSafely(true);
                break;
            case ERewardState.NotYet:
                iconImage.color = NormalColor;
                highlight.SetActiveSafely(false);
                receivedObj.SetActiveSafely(false);
                break;
        }
    }

    private void ClearInfo()
    {
        if (info != null)
        {
            info.state.OnValueChanged -= OnStateChanged;
        }
    }

    /// <summary>
    /// Detaches from the info so it stops calling into this closed cell.
    /// </summary>
    public override void Close()
    {
        ClearInfo();
        base.Close();
    }
}
