/*
 * Shows lobby 3D hero models for the local player and up to three teammates, next to one card for
 * the local player and three teammate cards. Setup builds the camera, the cards and four model
 * slots. Every refresh hides all models and places them again: slot 0 is always the local player,
 * and card team[k] is paired with model slot k+1. Hidden models stay in a pool keyed by hero id
 * and are reused instead of being instantiated again. Refreshes run once during setup, on each
 * team-change event and on activation, while status changes decide whether the leave-team pane
 * opens.
 */
using Chiji.cache.proxy_model;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using io.dranonix.chiji;
using io.dranonix.chiji.fbs;
using io.dranonix.chiji_protocol;
using Io.Dranonix.ChijiProtocol.Pb;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerMainDisplay : UIBase<PlayerMainDisplay>
{
    /// <summary>
    /// Builds the camera rig and the hero model objects used below; Close destroys it.
    /// </summary>
    ShowCharacter mShowCharacter = new ShowCharacter();

    /// <summary>
    /// Values double as inventory indices, and the code adds a loop counter to TeamMeatOne and to
    /// PlayerOne, so the three card entries and the four slot entries must stay consecutive and in
    /// this order.
    /// </summary>
    private enum EWidget
    {
        CameraRoot,
        PlayerRoot,
        TeamMeatOne,
        TeamMeatTwo,
        TeamMeatThree,
        PlayerOne,
        PlayerTwo,
        PlayerThree,
        PlayerFour,
        PlayerSetZeroPos,
    };
    private GameObject playerSetZeroPos;

    /// <summary>
    /// Local position given to a slot parent when a model is placed in it; the index matches the
    /// slot index passed to CreatePlayer.
    /// </summary>
    Vector3[] playerTrans = new Vector3[]
        {
            new Vector3(28.5f, -9.9f ,-13.5f),
            new Vector3(-34.9f, -20.1f,-66.1f),
            new Vector3(96.1f , -13.4f, -52f),
            new Vector3(-102.2f, -20f , -66f)
        };
    /// <summary>
    /// Slot parents for models: index 0 holds the local player and 1 to 3 hold the teammates shown
    /// on team[0] to team[2].
    /// </summary>
    GameObject[] playerParent = new GameObject[4];
    /// <summary>
    /// Pool of every model created, shown or hidden; RemovePlayer clears an entry's isOn, and
    /// GetNotOnPlayerObj removes the entry when it hands that model out again.
    /// </summary>
    List<SexOfPlayer> playerDic = new List<SexOfPlayer>();

    /// <summary>
    /// One pooled model, with the slot it last held and the hero id and hero gender used to wear
    /// and unwear its avatar items.
    /// </summary>
    private class SexOfPlayer
    {
        public int index;
        public int uid;
        public int heroId;
        public bool heroSex;
        public GameObject player;
        public bool isOn;
    }


    private PlayerOneComponent PlayerRoot;
    /// <summary>
    /// Teammate cards; card k shows the player whose model sits in slot k+1.
    /// </summary>
    private TeamMateComponent[] team = new TeamMateComponent[3];
    private LeaveTheTeam leaveTeam;

    /// <summary>
    /// The container is initialized first because the cards and the refresh below read from it, and
    /// RefressUI(null) draws the current team straight away.
    /// </summary>
    protected override void SetUIObject()
    {
        TeamMateContainer.GetInstance().InitContainer();
        Camera cameraRig;
        GameObject CameraRoot = mShowCharacter.CreateCamera(out cameraRig);
        cameraRig.depth = 9;
        GameObject obj = inventory.Get((int)EWidget.CameraRoot);
        cameraRig.gameObject.AddComponent<ModelRotate>();
        CameraRoot.SetParent(obj);

        PlayerRoot = inventory.AddComponent<PlayerOneComponent>((int)EWidget.PlayerRoot);
        PlayerRoot.Initialize(m_window);

        for (int i = 0; i < team.Length; i++)
        {
            team[i] = inventory.AddComponent<TeamMateComponent>((int)EWidget.TeamMeatOne + i);
            team[i].Initialize(m_window);
            team[i].SetActive(false);
        }

        for (int i = 0; i < playerParent.Length; i++)
        {
            playerParent[i] = inventory.Get((int)EWidget.PlayerOne + i);
        }
        playerSetZeroPos = inventory.Get((int)EWidget.PlayerSetZeroPos);

        leaveTeam = UIBase<LeaveTheTeam>.CreateWindow("Exporter/UI/Lobby/Prefabs/LeaveTheTeam");
        
        playerDic.Clear();

        RefressUI(null);

        base.SetUIObject();
    }
    protected override void RegisterListener()
    {
        // Team changes, which the container broadcasts after every rebuild, redraw the whole view.
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.STATUS_CHANGE].BubbleEventHandler += OnStatusUpdate;
        EventManager.instance.RegisterListener<List<TeamPlayer>>(EventID.TeamMateChange,RefressUI);

        base.RegisterListener();
    }
    protected override void RemoveListener()
    {
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.STATUS_CHANGE].BubbleEventHandler -= OnStatusUpdate;
        EventManager.instance.RemoveListener<List<TeamPlayer>>(EventID.TeamMateChange, RefressUI);
        // Also unsubscribes the container from its team events.
        TeamMateContainer.GetInstance().ClearMQWhileClose();

        base.RemoveListener();
    }

    /// <summary>
    /// Opens the leave-team pane when the local player is in a team and has lobby status, and
    /// closes it otherwise. A non-null event comes from the status subscription and is ignored
    /// while the panel stack holds more than one panel and the top one is not the main panel.
    /// SetActive passes null to skip that check.
    /// </summary>
    private void OnStatusUpdate(ProxyModelUpdateEvent bubbleEvent)
    {
        // 如果结算界面存在时,不能对按钮操作
        if (bubbleEvent != null)
        {
            var panelStack = ReturnPanelContainer.GetInstance().GetUIComponentStack();
            if (panelStack.Count > 1 && panelStack.Peek().PanelType != PanelType.MainPanel)
            {
                return;
            }
        }
        var data = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();

        PlayerGameStatus status = (PlayerGameStatus)data.status;
        if (!TeamMateContainer.GetInstance().IsSoloTeam() && status == PlayerGameStatus.LOBBY)
        {
            EventManager.instance.BroadCast(EventID.OpenLeaveTeamPane);
        }
        else
        {
            EventManager.instance.BroadCast(EventID.CloseLeaveTeamPane);
        }
    }

    /// <summary>
    /// Redraws from the container's current data rather than from the list argument, which may be
    /// null. Returns at once while the window is inactive, so SetActive(true) refreshes on the way
    /// in. A one-player team shows a single empty card, two players show the mate on team[0] and an
    /// empty card on team[1], and three or more go through SetTeamMateData.
    /// </summary>
    private void RefressUI(List<TeamPlayer> list)
    {
        if (this.gameObject.activeSelf == false)
        {
            return;
        }

        var manager = TeamMateContainer.GetInstance();

        for (int i = 0; i < playerParent.Length; i++)
        {
            // Every slot is emptied first, so models from an earlier team layout never linger.
            RemovePlayer(i);
        }

        CreatePlayer(manager.GetPlayer(), 0);

        PlayerRoot.Refress();

        if (manager.IsSoloTeam())
        {
            for (int i = 0; i < team.Length; i++)
            {
                if (i == 0)
                {
                    team[i].SetActive(true);
                    team[i].Refress(null);
                }
                else
                {
                    team[i].SetActive(false);
                }
            }
            EventManager.instance.BroadCast(EventID.CloseLeaveTeamPane);
        }

        if (manager.IsDoubleTeam())
        {
            TeamPlayer mateOne = manager.GetTeamPlayer()[0];
            team[0].SetActive(true);
            team[0].Refress(mateOne);
            CreatePlayer(mateOne, 1);
            team[1].SetActive(true);
            team[1].Refress(null);
            team[2].SetActive(false);
            EventManager.instance.BroadCast(EventID.OpenLeaveTeamPane);
        }
        if (manager.IsQuadraTeam())
        {
            SetTeamMateData(manager);
            EventManager.instance.BroadCast(EventID.OpenLeaveTeamPane);
        }

        // Sent after every refresh that runs, whatever the team size.
        EventManager.instance.BroadCast(EventID.CanStartMatch);
    }

    /// <summary>
    /// When the local player is not leader, the leader takes team[0] and slot 1 and the non-leader
    /// others fill from team[1]. When the player leads, all other members fill from team[0]. If no
    /// leader is found among the others, the cards keep their previous state.
    /// </summary>
    void SetTeamMateData(TeamMateContainer cont)
    {
        if (!cont.IsPlayerLeader())
        {
            TeamPlayer leader = cont.GetTeamLeaderWithNotPlayer();
            if (leader != null)
            {
                team[0].SetActive(true);
                team[0].Refress(leader);
                CreatePlayer(leader, 1);
                SetTeamActive(cont, cont.GetOtherTeamMates(), 1);
            }
        }
        else
        {
            SetTeamActive(cont, cont.GetTeamPlayer(), 0);
        }

    }

    /// <summary>
    /// Fills cards from start to the last one: list[i - start] goes to card i and model slot i + 1,
    /// and cards past the end of the list show as empty. Example: start 1 with one mate puts that
    /// mate on card 1 and slot 2 and leaves card 2 empty.
    /// </summary>
    void SetTeamActive(TeamMateContainer cont, List<TeamPlayer> list, int start)
    {
        for (int i = start; i < team.Length; i++)
        {
            team[i].SetActive(true);
            if (i >= list.Count + start)
            {
                team[i].Refress(null);
            }
            else
            {
                team[i].Refress(list[i - start]);
                CreatePlayer(list[i - start], i + 1);
            }
        }
    }

    /// <summary>
    /// Hides the models recorded for this slot and takes off their hat and backpack, but keeps
    /// their entries in the pool for reuse.
    /// </summary>
    void RemovePlayer(int index)
    {
        for (int i = 0; i < playerDic.Count; i++)
        {
            if (playerDic[i].index == index)
            {
                playerDic[i].isOn = false;
                CtiAvatarPlayer cap = playerDic[i].player.GetComponent<CtiAvatarPlayer>();
                if (cap != null)
                {
                    cap.UnWear(CtiAvatarPlayer.E_TYPE.E_HAT, playerDic[i].heroSex);
                    cap.UnWear(CtiAvatarPlayer.E_TYPE.E_BACKPACK, playerDic[i].heroSex);
                }
                playerDic[i].player.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Local position and scale captured from the first model instantiated under playerSetZeroPos,
    /// then applied again to every model that is placed or reclaimed.
    /// </summary>
    Vector3 parentInit = Vector3.zero;
    Vector3 deltaSize = Vector3.zero;
    /// <summary>
    /// Returns the first hidden model with this hero id, or null. The entry is removed because
    /// CreatePlayer records a fresh one, and the model goes back under playerSetZeroPos with the
    /// baseline transform.
    /// </summary>
    private GameObject GetNotOnPlayerObj(int heroId)
    {
        for (int i = 0; i < playerDic.Count; i++)
        {
            if (!playerDic[i].isOn && playerDic[i].heroId == heroId)
            {
                SexOfPlayer player = playerDic[i];
                playerDic.Remove(playerDic[i]);
                player.player.SetParent(playerSetZeroPos.gameObject);
                player.player.transform.localPosition = parentInit;
                player.player.transform.localScale = deltaSize;
                return player.player;
            }
        }
        return null;
    }

    /// <summary>
    /// Places a model for this player in slot indexParam, reusing a pooled model of the same hero
    /// when one exists and instantiating one otherwise.
    /// </summary>
    private void CreatePlayer(TeamPlayer playerParam, int indexParam)
    {
        bool playerSex = playerParam.heroGender;
        int heroId = playerParam.heroId;
        GameObject parentObj = GetNotOnPlayerObj(heroId);

        if (parentObj == null)
        {
            parentObj = GameObject.Instantiate(GetModelParent(heroId)) as GameObject;

            playerSetZeroPos.transform.localPosition = Vector3.zero;
            parentObj.SetParent(playerSetZeroPos.gameObject);
            // The baseline is taken only while parentInit is still zero, so later instances reuse
            // the first one's values.
            if (parentInit.Equals(Vector3.zero))
            {
                parentInit = parentObj.transform.localPosition;
                deltaSize = parentObj.transform.localScale;
            }

            // The collider is one unit wide and deep and two units tall, spanning y 0 to 2 in the
            // model's local space. It is added only to new instances, so a reused model does not
            // get a second one.
            BoxCollider boxCol = parentObj.AddComponent<BoxCollider>();
            boxCol.center = new Vector3(0, 1.0f, 0);
            boxCol.size = new Vector3(1f, 2f, 1f);
        }

        // Parenting under the slot and moving the slot parent puts the model at
        // playerTrans[indexParam], and the baseline local transform is then restored.
        parentObj.SetParent(playerParent[indexParam].gameObject);
        playerParent[indexParam].transform.localPosition = playerTrans[indexParam];
        parentObj.transform.localPosition = parentInit;
        parentObj.transform.localScale = deltaSize;
        parentObj.SetActive(true);

        SexOfPlayer sop = new SexOfPlayer();
        sop.index = indexParam;
        sop.heroSex = playerSex;
        sop.heroId = heroId;
        sop.isOn = true;
        sop.player = parentObj;

        playerDic.Add(sop);

        // Items are worn with the hero gender recorded above, the same value RemovePlayer uses to
        // take them off.
        CtiAvatarPlayer cap = parentObj.GetComponent<CtiAvatarPlayer>();
        if (cap != null)
        {
            cap.Wear(CtiAvatarPlayer.E_TYPE.E_HAT, playerParam.hatRid, playerSex);
            cap.Wear(CtiAvatarPlayer.E_TYPE.E_BACKPACK, playerParam.bagRid, playerSex);
        }
    }
    private UnityEngine.Object GetModelParent(int heroId)
    {
        return mShowCharacter.CreateObject(heroId);
    }

    /// <summary>
    /// The pool is cleared together with destroying mShowCharacter.
    /// </summary>
    public override void Close()
    {
        if (mShowCharacter != null)
        {
            mShowCharacter.Destroy();
            playerDic.Clear();
        }

        base.Close();
    }
    /// <summary>
    /// The leave-team window follows this window's visibility. On showing, the pane state and the
    /// models are brought up to date, because RefressUI skips its work while hidden.
    /// </summary>
    public override void SetActive(bool isActive)
    {
        leaveTeam.SetActive(isActive);
        base.SetActive(isActive);
        if (isActive)
        {
            OnStatusUpdate(null);
            RefressUI(null);
        }
    }
}
