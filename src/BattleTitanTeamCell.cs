/*
 * Shows one team's combined score in a titan fight, as text and a fill bar, and sets up the member
 * cells for that team. Init builds the member list: the local team's members when isHost is true,
 * or else every remote player not on that team. It then fills the child slots, reads the target
 * score from config and draws the first score. A listener on proxy event 22042 recomputes the
 * score when the updated player belongs to this team. A static flag, shared by every instance,
 * lets the 90% notification broadcast once until Close clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Player;
using Chiji.Network;
using Chiji.cache.proxy_model;
using io.dranonix.chiji.fbs;
using UnityEngine.EventSystems;
using Chiji.Game.Data;

public class BattleTitanTeamCell : UIComponent
{
    Text curText;
    Text maxText;
    Image fillImage;
    bool isHost;
    List<int> memberList;
    int endScore;
    int preScore;
    static bool notifyed = false;

    enum EWidget
    {
        CurText,
        MaxText,
        FillImage,
        MemberRoot
    }

    /// <summary>
    /// isHost must be set before Init runs, because Init uses it to choose which players belong to
    /// this cell.
    /// </summary>
    public void Initialize(UIWindow window, bool isHost)
    {
        this.isHost = isHost;
        Initialize(window);
    }

    protected override bool Init()
    {
        var inventory = GetComponent<GameObjectInventory>();
        curText = inventory.GetComponent<Text>((int)EWidget.CurText);
        maxText = inventory.GetComponent<Text>((int)EWidget.MaxText);
        fillImage = inventory.GetComponent<Image>((int)EWidget.FillImage);
        var memberRoot = inventory.GetComponent<Transform>((int)EWidget.MemberRoot);
        // A new list is built from the team members, so the host branch keeps its own list rather
        // than the proxy model's.
        List<int> hostList = new List<int>(ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers);
        if (isHost)
            memberList = hostList;
        else
        {
            memberList = new List<int>();
            foreach (var item in ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers)
            {
                if (!hostList.Contains(item.Key))
                {
                    memberList.Add(item.Key);
                }
            }
        }
        // Slot i shows memberList[i]; for example, 5 slots and 3 members hide slots 3 and 4.
        for (int i = 0; i < memberRoot.childCount; i++)
        {
            var trans = memberRoot.GetChild(i);
            if (i < memberList.Count)
            {
                var member = trans.gameObject.AddComponent<BattleTitanTeamMemberCell>();
                member.Initialize(m_window);
                member.SetPlayer(memberList[i]);
            }
            else
            {
                trans.SetActiveSafely(false);
            }
        }

        TitanFightConfig config = StaticDataManager.instance.GetTitanFightConfig();
        endScore = config.FightScore;
        maxText.text = NumericStringManager.instance.GetNumber(endScore);
        UpdateScore();

        return base.Init();
    }

    protected override void RegisterListener()
    {
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22042].BubbleEventHandler += OnTitanScoreUpdate;
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22042].BubbleEventHandler -= OnTitanScoreUpdate;
        base.RemoveListener();
    }

    private void OnTitanScoreUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        // curs[0] is taken as the id of the updated player, so updates for other teams are
        // skipped.
        if (memberList.Contains(bubbleevent.curs[0]))
            UpdateScore();
    }

    void UpdateScore()
    {
        int curScore = 0;
        RemoteFightPlayerPM pm;
        for (int i = 0; i < memberList.Count; i++)
        {
            if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(memberList[i], out pm))
            {
                curScore += pm.score;
                // With endScore 1000 the threshold is 900; the test uses the running sum, firing
                // when it goes from below 900 to at least 900.
                if (!notifyed && curScore >= endScore * 0.9f && preScore < endScore * 0.9f)
                {
                    // 5 marks the host's team and 6 the other side.
                    EventManager.instance.BroadCast<int>(EventID.BattleSceneNotify, isHost ? 5 : 6);
                    notifyed = true;
                }
                preScore = curScore;
            }
        }
        curText.text = NumericStringManager.instance.GetNumber(curScore);
        // For example, a score of 450 out of 1000 gives a fill of 0.45.
        fillImage.fillAmount = curScore / (float)endScore;
    }

    public override void Close()
    {
        // Clears the shared flag so a later fight can notify again.
        notifyed = false;
        base.Close();
    }
}
