/*
 * Creates one signal mark per relevant player from a SimpleObjPool and forwards scale changes to
 * all of them. The host camp uses the local team members; any other camp uses the remote players
 * who are not on the team. Each mark receives the player id and that player's position in the team
 * list.
 */
using Chiji.Game.Player;
using Chiji.Gameplay.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleMapSignalWidget : UIComponent
{
    protected List<BattleMapBaseSignalMark> markList = new List<BattleMapBaseSignalMark>(4);
    private SimpleObjPool pool;

    private Func<GameObject, object> OnInit;
    private ECampType campType;

    /// <summary>
    /// Stores campType and OnInit before the base Initialize so they are set when Init reads them.
    /// </summary>
    public void Initialize(UIWindow window, Func<GameObject, object> OnInit, ECampType campType = ECampType.Host)
    {
        this.campType = campType;
        this.OnInit   = OnInit;

        Initialize(window);
    }

    protected override bool Init()
    {
        pool = GetComponent<SimpleObjPool>();

        List<int> ids;
        // Copies the team list so later filtering works on a local snapshot.
        List<int> teamMembers = new List<int>(ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers);

        if (campType == ECampType.Host)
        {
            ids = teamMembers;
        }
        else
        {
            ids = new List<int>();

            var e = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.GetEnumerator();
            while (e.MoveNext())
            {
                //敌方不显示队友
                if (campType != ECampType.Host && teamMembers.Contains(e.Current.Key))
                {
                    continue;
                }

                ids.Add(e.Current.Key);
            }
         }

        // The pool is sized to exactly the number of ids, so each FetchComponent below gets one
        // pre-created object.
        pool.Init(ids.Count, OnInit);

        for (var i = 0; i < ids.Count; i++)
        {
            var script = pool.FetchComponent<BattleMapBaseSignalMark>();
            // List.IndexOf returns -1 for non-team players, so enemy marks get index -1.
            script.SetPlayer(ids[i], ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers.IndexOf(ids[i]));
            markList.Add(script);
        }

        return base.Init();
    }

    public void SetScale(float scale)
    {
        for (var i = 0; i < markList.Count; ++i)
        {
            markList[i].scale = scale;
        }
    }
}
