/*
 * Shows a report dialog for another player after a match, with one toggle per child of the grid.
 * An event carrying a player id opens it, fills in the nickname from the fight scene's remote
 * players and clears earlier selections. On confirm, the checked toggles are packed into a bitmask
 * and sent as a report packet with the scene and player ids. A success event is broadcast with the
 * reported player's id, and the dialog closes. With nothing checked, confirm sends nothing and the
 * dialog stays open.
 */
using Chiji;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SettlementComplainPanel : UIComponent
{
    #region ---------- 私有枚举 ----------

    private enum EWidget
    {
        Grid,
        ConfirmBtn,
        CancelBtn,
        NameText
    }
    #endregion

	#region ---------- 成员变量 ----------
	private MultiToggle[] toggles;
    private Text nameText;
    /// <summary>
    /// Id of the player being reported, set by Show and read when the confirm button is pressed.
    /// </summary>
    private int playerId;
    /// <summary>
    /// 出厂配置表中的枚举值，可参考c#matches.ReportType
    /// </summary>
    private int[] adaptType = new int[]{ 0, 1, 2, 3, 4 };
   
    #endregion

    #region ---------- 受保护方法 ----------

    protected override bool Init()
    {
        var widget = GetComponent<GameObjectInventory>();
        var toggleRoot = widget.Get((int)EWidget.Grid);
        // The toggle count comes from the prefab's children under the grid slot, not from
        // adaptType.
        var childCount = toggleRoot.transform.childCount;
        toggles = new MultiToggle[childCount];
        for (int i = 0;i < childCount;i++)
        {
            var toggle = toggleRoot.transform.GetChild(i).gameObject.AddComponent<MultiToggle>();
            toggle.Initialize(m_window);
            toggle.Value = false.ToInt();
            toggles[i] = toggle;
        }

        nameText = widget.GetComponent<Text>((int)EWidget.NameText);
        var confirmBtn = widget.Get((int)EWidget.ConfirmBtn);
        var cancelBtn = widget.Get((int)EWidget.CancelBtn);
        UIEventListener.Get(confirmBtn).SetEvent(UIEventType.PointerClick, OnConfirmBtnClicked);
        UIEventListener.Get(cancelBtn).SetEvent(UIEventType.PointerClick, OnCancelBtnClicked);

        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<int>(EventID.SettlementPanel_ComplainPanel_RequestOpen, OnRequestOpen);
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<int>(EventID.SettlementPanel_ComplainPanel_RequestOpen, OnRequestOpen);
        base.RemoveListener();
    }

  

    #endregion

    #region ---------- 私有方法 ----------
    private void OnRequestOpen(int id)
    {
        Show(id);
    }
    /// <summary>
    /// If the id is not among the remote players, the name label keeps whatever text it already
    /// had.
    /// </summary>
    public void Show(int playerId)
    {
        this.playerId = playerId;
        Chiji.cache.proxy_model.RemoteFightPlayerPM player;
        if(ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(playerId,out player))
        {
            nameText.text = player.nickname;
        }
        ClearSelections();
		SetActive(true);
    }
    private void OnConfirmBtnClicked(UIEvent e)
    {
        // Example: toggles 0 and 2 checked gives 1<<0 | 1<<2 = 5.
        int result = 0;
		for (int i = 0; i < toggles.Length; i++)
		{
			if (toggles[i].Value.ToBool())
			{
				result |= 1 << adaptType[i];
			}
		}
        if (result > 0)
        {
            var msg = new Io.Dranonix.ChijiProtocol.Pb.ReportParam();
            msg.FightUId = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().sceneUId;
            msg.BeReportedUId = playerId;
            msg.ReporterUId = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().uid;
            msg.ReportType = result;
            long sceneUUId;
            // FightUUId is set only when the scene's string id parses as a long; otherwise that
            // field is left at its default.
            if (long.TryParse(ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().sceneUUId, out sceneUUId))
            {
                msg.FightUUId = sceneUUId;
            }
            var packet = Chiji.Network.Packet.New((ushort)matches.Msg2sMsgTy.C_REPORT_PARAM, msg);
            Chiji.Network.CtiLobbyClient.instance.Send(packet);
            EventManager.instance.BroadCast(EventID.SettlementPanel_Complain_Successfully, playerId);
            SetActive(false);
        }
    }
    private void OnCancelBtnClicked(UIEvent e)
    {
        SetActive(false);
    }

    
    /// <summary>
    /// Called on every Show, so a reopened dialog never carries over earlier selections.
    /// </summary>
    private void ClearSelections()
    {
        for(int i = 0;i < toggles.Length;i++)
        {
            toggles[i].Value = false.ToInt();
        }
    }

    
    #endregion

}
