/*
 * Keeps an ordered list of proxy-model handlers, passes every incoming packet to each of them, and
 * clears their listener tables when shut down. Init fills the list in a fixed order that the two
 * typed accessors depend on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Chiji;
using Chiji.Network;
using Chiji.cache.proxy_model;
using barreleye.cache.proxy_model;

public class ProxyModelManager : Singleton<ProxyModelManager>
{
    /////////////////////////////////////////////////////////////////////////
    public List<IProxyModelHandler> pmHandlers = new List<IProxyModelHandler>();

    /////////////////////////////////////////////////////////////////////////

    public override void Init()
    {
        // The order of these two calls sets indices 0 and 1, which the typed accessors below rely
        // on.
        this.pmHandlers.Add(new Chiji.cache.proxy_model.ProxyModelHandler());
        this.pmHandlers.Add(new barreleye.cache.proxy_model.ProxyModelHandler());
    }

    public override void UnInit()
    {
        // Listeners must be cleared before the list is emptied, or the handlers can no longer be
        // reached.
        ClearHandlers();
        pmHandlers.Clear();
    }

    public Chiji.cache.proxy_model.ProxyModelHandler chijiProxyModelHandler()
    {
        return (Chiji.cache.proxy_model.ProxyModelHandler)pmHandlers[0];
    }

    public barreleye.cache.proxy_model.ProxyModelHandler barreleyeProxyModelHandler()
    {
        return (barreleye.cache.proxy_model.ProxyModelHandler)pmHandlers[1];
    }

    public void ClearHandlers()
    {
        for (int i = 0; i < pmHandlers.Count; ++i)
        {
            // Reflection finds a public field named eventHandlers; a handler without one is
            // skipped, and a field of another type makes the cast throw.
            var handlers = pmHandlers[i].GetType().GetField("eventHandlers");
            if (handlers != null)
            {
                var handlerTable = (Dictionary<int, ProxyModelUpdateListener>)handlers.GetValue(pmHandlers[i]);
                if (handlerTable != null)
                {
                    var iter = handlerTable.GetEnumerator();
                    while (iter.MoveNext())
                    {
                        iter.Current.Value.Clear();
                    }
                    iter.Dispose();
                }
            }
        }
    }

    public void HandleMessage(Packet packet)
    {
        for (int i = 0; i < pmHandlers.Count; ++i)
        {
            // Each handler is guarded on its own, so one handler throwing is logged and the later
            // handlers still get the packet.
            try
            {
                pmHandlers[i].handlerUpdateMessage(packet);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                Debug.LogError(e.StackTrace);
            }
        }
    }
}
