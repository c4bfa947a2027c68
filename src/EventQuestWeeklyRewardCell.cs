/*
 * Shows one weekly reward tier: its activity threshold, a fill image for progress toward it, and a
 * clickable icon. Set binds the tier's info and listens to its state, dimming the icon once the
 * tier is Received. Clicking a Done tier sends the same reward request type as the daily boxes,
 * but opens the weekly waiting panel.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using UnityEngine;
using UnityEngine.UI;
using Io.Dranonix.ChijiProtocol.Pb;

public class EventQuestWeeklyRewardCell : UIComponent 
{
    enum EWidget
    {
        Icon,
        Fill,
        ActivityText,
    }
    
    private static Color NormalColor = Color.white;
    private static Color ReceivedColor = new Color(1, 1, 1, 0.5f);

    private EventQuestRewardInfo info;
    private Image iconImage;
    private Text activityText;
    private Image fillImage;
    
    protected override bool Init()
    {
        GameObjectInventory gameObjectInventory = GetComponent<GameObjectInventory>();

        iconImage = gameObjectInventory.GetComponent<Image>((int) EWidget.Icon);
        fillImage = gameObjectInventory.GetComponent<Image>((int) EWidget.Fill);
        activityText = gameObjectInventory.GetComponent<Text>((int) EWidget.ActivityText);
        UIEventListener.Get(iconImage.gameObject).SetEvent(UIEventType.PointerClick, OnClick);
        return base.Init();
    }

    /// <summary>
    /// Only Done tiers send a request; any other state ignores the click.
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
        
        WaitingPanel.TryOpen(WaitingID.WaitReceiveWeeklyReward);
        
        Umeng.Analytics.Event("MissionWeekBox");
    }

    /// <summary>
    /// Writes the threshold text but not the icon tint, which changes only on the next state
    /// notification.
    /// </summary>
    public void Set(EventQuestRewardInfo newInfo)
    {
        ClearInfo();
        
        info = newInfo;
        info.state.OnValueChanged += OnStateChanged;
        activityText.text = NumericStringManager.instance.GetNumber(info.activityValue);
    }

    private void OnStateChanged(int pre, int cur)
    {
        switch ((ERewardState) cur)
        {
            case ERewardState.Done:
                iconImage.color = NormalColor;
                break;
            case ERewardState.Received:
                iconImage.color = ReceivedColor;
                break;
            case ERewardState.NotYet:
                iconImage.color = NormalColor;
                break;
        }
    }

    /// <summary>
    /// Fill is progress over the tier's threshold, e.g. activity 30 against 60 gives 0.5. It reads
    /// info, so Set must run first.
    /// </summary>
    public void UpdateActivity(int activity)
    {
        fillImage.fillAmount = activity / (float) info.activityValue;
    }

    private void ClearInfo()
    {
        if (info != null)
        {
            info.state.OnValueChanged -= OnStateChanged;
        }
    }

    /// <summary>
    /// Detaches from the bound info before closing.
    /// </summary>
    public override void Close()
    {
        ClearInfo();
        base.Close();
    }
}
