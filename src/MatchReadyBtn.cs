/*
 * Shows a ready indicator only while the player proxy model reports MATCH status, and hides it
 * again for every other status. The component starts hidden and subscribes to two sources: the
 * LobbyPanel_StartMatch broadcast, which delivers the chosen fight mode, and bubble updates from
 * the player proxy model, which drive visibility. Each start-match broadcast stores the mode and
 * then calls RefreshQueueCount, which reads the match scene model and branches on that stored
 * mode.
 */
using Chiji.cache.proxy_model;
using Io.Dranonix.ChijiProtocol.Pb;
using io.dranonix.chiji_protocol;
using UnityEngine;
using UnityEngine.UI;

public class MatchReadyBtn : Chiji.Gameplay.UI.UIComponent
{
    enum EWidget
    {
        CountText,
        StartBtn,
    }

    Text countText;
    GameObject startBtn;
    /// <summary>
    /// Raw mode value from the last LobbyPanel_StartMatch broadcast. It stays the int the event
    /// carries and is cast to FightMode only inside RefreshQueueCount.
    /// </summary>
    int fightMode;

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        countText = inventory.GetComponent<Text>((int)EWidget.CountText);
        startBtn = inventory.Get((int)EWidget.StartBtn);

        Chiji.Gameplay.UI.UIEventListener.Get(startBtn).SetEvent(Chiji.Gameplay.UI.UIEventType.PointerClick, OnClicked);
        // The component starts hidden. Only OnStatusUpdate can make it visible, once the player
        // model reports MATCH.
        SetActive(false);
        return base.Init();
    }

    protected override void RegisterListener()
    {
        Chiji.Gameplay.Utilities.EventManager.instance.RegisterListener<int>(EventID.LobbyPanel_StartMatch, OnStartMatch);
        // RemoveListener mirrors each subscription here. A handler added without its matching
        // removal stays attached to the shared player model event after this component is torn
        // down.
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)EProxyModelType.PLAYER_PM].BubbleEventHandler += OnStatusUpdate;       
    }

    protected override void RemoveListener()
    {
        Chiji.Gameplay.Utilities.EventManager.instance.RemoveListener<int>(EventID.LobbyPanel_StartMatch, OnStartMatch);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)EProxyModelType.PLAYER_PM].BubbleEventHandler -= OnStatusUpdate;
    }

    void OnStatusUpdate(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
    {
        PlayerGameStatus playerStatus = (PlayerGameStatus)ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().status;
        SetActive(playerStatus == PlayerGameStatus.MATCH);
    }

    void OnStartMatch(int mode)
    {
        this.fightMode = mode;
        RefreshQueueCount();
    }

    void OnModeQueueUpdate(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
    {
        RefreshQueueCount();
    }

    void OnClicked(Chiji.Gameplay.UI.UIEvent obj)
    {

    }

    void RefreshQueueCount()
    {
        MatchScenePM matchPM = ProxyModelManager.instance.chijiProxyModelHandler().MatchScenePM();
        switch ((FightMode)fightMode)
        {
            case FightMode.Solo:
                {
                    break;
                }
            case FightMode.Team2:
                {
                    break;
                }
            case FightMode.Team4:
                {
                    break;
                }
        }
    }

}
