/*
 * Server-side pipe that remembers every pipe joined to it and can push one packet to all of them.
 * Join records a pipe only once, so a repeated Join neither adds a second entry nor calls the
 * joiner's OnJoin again; Leave likewise notifies only a pipe that was recorded.
 */
using System;
using System.Collections.Generic;

namespace Calrorel.Network
{
    // AbstractNetworkPipe when used as server
    public abstract class AbstractServerNetworkPipe<T> : AbstractNetworkPipe<T>
    {
        protected List<AbstractNetworkPipe<T>> m_conntectedPipes = new List<AbstractNetworkPipe<T>>();

        /// <summary>
        /// Unlike Send, pkt is not checked for null here; null list entries are skipped.
        /// </summary>
        public void Broadcast(T pkt) {
            for (int i = 0; i < m_conntectedPipes.Count; ++i) {
                if (m_conntectedPipes[i] != null) {
                    m_conntectedPipes[i].Receive(this, pkt);
                }
            }
        }

        public override void Join(IPipe pipe) {
            AbstractNetworkPipe<T> networkPipe = pipe as AbstractNetworkPipe<T>;
            if (networkPipe != null && !m_conntectedPipes.Contains(networkPipe)) {
                m_conntectedPipes.Add(networkPipe);
                base.Join(pipe);
            }
        }

        public override void Leave(IPipe pipe) {
            AbstractNetworkPipe<T> networkPipe = pipe as AbstractNetworkPipe<T>;
            if (networkPipe != null && m_conntectedPipes.Contains(networkPipe)) {
                m_conntectedPipes.Remove(networkPipe);
                base.Leave(pipe);
            }
        }
    }
}
