/*
 * Popup for the account-binding reward quest. It shows a button that sends the player to binding
 * when no Facebook or Google account is bound, and a claim button otherwise. Every button closes
 * the popup first, which also turns the UI show camera back on.
 */
using UnityEngine;
using Chiji.Gameplay.UI;

public class LobbySDKReward : UIBase<LobbySDKReward>
{
    Transform Redpoint;
    GameObject QuestBind;
    GameObject QuestReward;
    protected override void SetUIObject()
    {
        QuestBind = gameObject.FindChild("GOTO");
        QuestReward = gameObject.FindChild("Claim");
        UIEventListener.Get(QuestBind).SetEvent(UIEventType.PointerClick, OnBtn_Quest_Bind);
        UIEventListener.Get(QuestReward).SetEvent(UIEventType.PointerClick, OnBtn_Quest_Reward);
        // The close button and the background both close the popup.
        UIEventListener.Get(gameObject.FindChild("CloseBtn")).SetEvent(UIEventType.PointerClick, OnBtn_Quese_Close);
        UIEventListener.Get(gameObject.FindChild("BG_1")).SetEvent(UIEventType.PointerClick, OnBtn_Quese_Close);
        base.SetUIObject();
    }

    public void OpenQuest()
    {
        UpdateQuest();
    }
    /// <summary>
    /// Any one bound account, Facebook or Google, is enough to show the claim button.
    /// </summary>
    void UpdateQuest()
    {
        if (ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().facebookBind || ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().googleBind)
        {
            QuestBind.SetActiveSafely(false);
            QuestReward.SetActiveSafely(true);
        }
        else
        {
            QuestBind.SetActiveSafely(true);
            QuestReward.SetActiveSafely(false);
        }
    }

    void OnBtn_Quest_Bind(UIEvent e)
    {//跳转绑定
        OnBtn_Quese_Close(null); 
        // The top panel is looked up under this popup's parent; if none is found, the popup stays
        // closed and nothing else happens.
        LobbyTopPanelNew lobbyTopPanel = transform.parent.GetComponentInChildren<LobbyTopPanelNew>();
        if (null == lobbyTopPanel)
        {
            return;
        }
        lobbyTopPanel.OnHeadIconClicked(null);
    }

    void OnBtn_Quest_Reward(UIEvent e)
    {
        OnBtn_Quese_Close(null);
        // When the reward flag is already set, a message box is shown and no fetch is sent.
        if (ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().sdkReward)
        {
            MessageBox.Show(19059, 19226, EMsgBtnType.Confirm);
            return;
        }
        RechargeUtil.FetchSDKReward();
    }

    void OnBtn_Quese_Close(UIEvent e)
    {
        gameObject.SetActiveSafely(false);
        ShowCharacter.EnableUIShowCamera(true);
    }

}
