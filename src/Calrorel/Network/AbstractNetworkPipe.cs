/*
 * Links typed pipes through a two-way handshake and passes packets between them directly.
 * A.Establish(B) calls B.Join(A), which, when A is an AbstractNetworkPipe<T> with the same T,
 * calls A.OnJoin(B); Release and Leave mirror this through OnLeave. Send hands the packet straight
 * to the receiver's Receive with this as sender, and does nothing when either is null.
 */
using Calrorel.Util;

namespace Calrorel.Network
{
    public abstract class AbstractNetworkPipe<T> : IPipe
    {
        public virtual void Establish(IPipe pipe) {
            if (pipe != null) {
                pipe.Join(this);
            }
        }

        public virtual void Release(IPipe pipe) {
            if (pipe != null) {
                pipe.Leave(this);
            }
        }

        public abstract void Receive(AbstractNetworkPipe<T> sender, T pkt);

        public void Send(AbstractNetworkPipe<T> receiver, T pkt) {
            if (receiver != null && pkt != null) {
                receiver.Receive(this, pkt);
            }
        }

        public virtual void Join(IPipe pipe) {
            if (pipe != null && pipe is AbstractNetworkPipe<T>) {
                (pipe as AbstractNetworkPipe<T>).OnJoin(this);
            }
        }

        public virtual void Leave(IPipe pipe) {
            if (pipe != null && pipe is AbstractNetworkPipe<T>) {
                (pipe as AbstractNetworkPipe<T>).OnLeave(this);
            }
        }

        protected virtual void OnJoin(IPipe pipe) {}
        protected virtual void OnLeave(IPipe pipe) {}
    }
}
