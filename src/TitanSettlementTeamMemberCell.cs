/*
 * Shows one player's row on the Titan settlement screen: name, nation flag, score, kills,
 * destroyed Titans, rank and MVP mark, plus one action button. The panel-wide mode (add friend or
 * complain) arrives as events and sets curState. btnEnableFlags records, per player, whether each
 * action is still allowed. UpdateState shows only the button for the current mode, and only while
 * its flag is set. SetPlayer must run after Init, which looks up the widgets and resets every flag
 * to true.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Player;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Network;

public class TitanSettlementTeamMemberCell:UIComponent
{
	/// <summary>
	/// The values double as indexes into btnInventory's children (0 to 2) and into btnEnableFlags,
	/// and Count sizes the flag array.
	/// </summary>
	public enum EState
	{
		AddFriend,
		Complain,
		Thumb,
		Count
	}

	enum EWidget
	{
		NameText,
		ScoreText,
		KillCountText,
		DestroyCountText,
		FlagImage,
		MvpObj,
		BtnInventory,
		NounText,
	}

	private Text nameText;
	private Text scoreText;
	private Text killCountText;
	private Text destroyCountText;
	private Text nounText;
	private Image flagImage;
	private GameObjectInventory btnInventory;
	private GameObject mvpObj;

	private EState curState;
	private int playerId;
	private bool[] btnEnableFlags = new bool[(int)EState.Count];

	protected override bool Init()
	{
		var gos = GetComponent<GameObjectInventory>();
		nameText = gos.GetComponent<Text>((int)EWidget.NameText);
		scoreText = gos.GetComponent<Text>((int)EWidget.ScoreText);
		killCountText = gos.GetComponent<Text>((int)EWidget.KillCountText);
		destroyCountText = gos.GetComponent<Text>((int)EWidget.DestroyCountText);
		flagImage = gos.GetComponent<Image>((int)EWidget.FlagImage);
		btnInventory = gos.GetComponent<GameObjectInventory>((int)EWidget.BtnInventory);
		nounText = gos.GetComponent<Text>((int)EWidget.NounText);
		mvpObj = gos.Get((int)EWidget.MvpObj);
		var addFriendBtn = btnInventory.Get(0);
		var complainBtn = btnInventory.Get(1);
		var thumbBtn = btnInventory.Get(2);

		UIEventListener.Get(addFriendBtn).SetEventSafely(UIEventType.PointerClick, OnAddBtnClicked);
		UIEventListener.Get(complainBtn).SetEventSafely(UIEventType.PointerClick, OnComplainBtnClicked);
		UIEventListener.Get(thumbBtn).SetEventSafely(UIEventType.PointerClick, OnThumbBtnClicked);

		for (int i = 0; i < btnEnableFlags.Length; ++i)
		{
			btnEnableFlags[i] = true;
		}

		// Every flag is true at this point, so the add-friend button shows until SetPlayer narrows
		// the flags.
		SetState(EState.AddFriend);
		return base.Init();
	}
		

	protected override void RegisterListener()
	{
		EventManager.instance.RegisterListener(EventID.SettlementPanel_AddFrinedMode, OnAddFriendMode);
		EventManager.instance.RegisterListener(EventID.SettlementPanel_ComplainMode, OnComplainMode);
		EventManager.instance.RegisterListener<int>(EventID.SettlementPanel_Complain_Successfully, OnComplainSuccessfully);
		base.RegisterListener();
	}

	/// <summary>
	/// Removes the same three handlers that RegisterListener adds.
	/// </summary>
	protected override void RemoveListener()
	{
		EventManager.instance.RemoveListener(EventID.SettlementPanel_AddFrinedMode, OnAddFriendMode);
		EventManager.instance.RemoveListener(EventID.SettlementPanel_ComplainMode, OnComplainMode);
		EventManager.instance.RemoveListener<int>(EventID.SettlementPanel_Complain_Successfully, OnComplainSuccessfully);
		base.RemoveListener();
	}

	private void OnAddFriendMode()
	{
		SetState(EState.AddFriend);
	}

	private void OnComplainMode()
	{
		SetState(EState.Complain);
	}

	private void OnComplainSuccessfully(int id)
	{
		// Complaint results are broadcast to every row, so only the row showing the reported
		// player hides its complain button.
		if (id == playerId)
		{
			btnEnableFlags[(int)EState.Complain] = false;
			UpdateState();
		}
	}

	private void OnAddBtnClicked(UIEvent obj)
	{
		var data = new AddInvitationParam()
		{ 
			PlayerUId = this.playerId,
		};
		// The request carries only the target's player id. After sending, the add button is
		// disabled on this row so it cannot be clicked twice.
		var packet = Packet.New(8026, data);
		CtiLobbyClient.instance.Send(packet, true);
		MessageBox.Show(19059, 18037, EMsgBtnType.Confirm, null);
		EventManager.instance.BroadCast(EventID.EVT_ADD_FRIEND_FROM_FIGHT_RESULT);
		btnEnableFlags[(int)EState.AddFriend] = false;
		UpdateState();
	}

	private void OnComplainBtnClicked(UIEvent obj)
	{
		EventManager.instance.BroadCast(EventID.SettlementPanel_ComplainPanel_RequestOpen, playerId);
	}

	private void OnThumbBtnClicked(UIEvent obj)
	{
		
	}

	public void SetPlayer(TitanSettlementTeamMemberInfo info)
	{
		playerId = info.playerId;
		nameText.text = info.name;
		if (playerId == CtiPlayerManager.instance.HostPlayerID)
		{
			nameText.SetColorSafely(GlobalDefine.HostTextColor);
			scoreText.SetColorSafely(GlobalDefine.HostTextColor);
			killCountText.SetColorSafely(GlobalDefine.HostTextColor);
			destroyCountText.SetColorSafely(GlobalDefine.HostTextColor);
		}
		flagImage.SetSpriteSafely(UISpriteUtility.GetNationSprite(info.nation));
		scoreText.text = NumericStringManager.instance.GetNumber(info.score);
		killCountText.text = NumericStringManager.instance.GetNumber(info.killCount);
		destroyCountText.text = NumericStringManager.instance.GetNumber(info.destroyCount);
		nounText.text = NumericStringManager.instance.GetNumber(info.noun);
		mvpObj.SetActive(info.isMvp);

		// Add friend is offered only for other players who are not already in the friend list, and
		// complaints only for other players.
		btnEnableFlags[(int)EState.AddFriend] = playerId != CtiPlayerManager.instance.HostPlayerID
			&& !ProxyModelManager.instance.chijiProxyModelHandler().SNSDataPM().friends.ContainsKey(playerId);
		
		btnEnableFlags[(int)EState.Complain] = playerId != CtiPlayerManager.instance.HostPlayerID;

		UpdateState();
	}

	public void SetState(EState state)
	{
		this.curState = state;

		UpdateState();
	}

	/// <summary>
	/// For example, in Complain mode with the complain flag false, all three buttons are hidden.
	/// Switching to AddFriend then shows button 0 if its flag is true.
	/// </summary>
	private void UpdateState()
	{
		for (int i = 0; i < (int)EState.Count; ++i)
		{
			if ((int)curState == i)
			{
				btnInventory.Get(i).SetActiveSafely(btnEnableFlags[(int)curState]);
			}
			else
			{
				btnInventory.Get(i).SetActiveSafely(false);
			}
		}
	}
}

/// <summary>
/// Plain stats record passed from TitanSettlementTeamCell to a row; isMvp and noun are filled in
/// after the team is sorted by score.
/// </summary>
public class TitanSettlementTeamMemberInfo
{
	public int playerId;
	public int nation;
	public int score;
	public int killCount;
	public int destroyCount;
	public bool isMvp;
	public string name;
	public int noun;
}
