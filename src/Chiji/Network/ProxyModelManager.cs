/*
 * Defines a pooled event that describes an update to a collection, and a listener that passes such
 * events to a multicast delegate. Clearing the listener unsubscribes every handler except those
 * marked as reserved. Reserving a handler does not subscribe it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Google.Protobuf.Collections;
using Chiji.Util;
using Calrorel.Util;
using Io.Dranonix.ChijiProtocol.Pb;
using Io.Dranonix.CommonProtocol.Pb;

namespace Chiji.Network {
    public partial class ProxyModelUpdateEvent : AbstractSmartObj {
        public ProxyModelUpdateEvent() {
        }

        /// <summary>
        /// Clears curs in place rather than replacing it, so the same list is reused after pooling.
        /// eventType, updateWay and Value keep their old values.
        /// </summary>
        public override void OnRelease() {
            if (curs != null) {
                curs.Clear();
            }
            updateObj = null;
            attachData = null;
        }

        public int eventType;
        public PMUpdatePackDTO.Types.CollectionUpdateWayENUM updateWay;
        public object updateObj;
        public RepeatedField<int> curs = new RepeatedField<int>();
        public object attachData;
        public object Value;
    }

    public class ProxyModelUpdateListener {
        public delegate void ProxyModelEventHandler ( ProxyModelUpdateEvent bubbleEvent );
        public ProxyModelEventHandler BubbleEventHandler=null;
        List<Delegate> _reserved_callback_list = new List<Delegate>();
        //reserved callbacks are kept when the listener is cleared
        public void Reserve ( ProxyModelEventHandler cb ) {
            // Null and duplicate handlers are ignored, so each delegate is listed at most once.
            if (cb!=null&&! _reserved_callback_list.Contains(cb)) {
                _reserved_callback_list.Add(cb);
            }
        }

        public void Unreserve( ProxyModelEventHandler cb) {
            if ( _reserved_callback_list.Contains(cb) ) {
                _reserved_callback_list.Remove(cb);
            }
        }

        /// <summary>
        /// With no subscribers, bubbling does nothing.
        /// </summary>
        public void Bubble(ProxyModelUpdateEvent bubbleEvent) {
            if (BubbleEventHandler!=null) {
                BubbleEventHandler(bubbleEvent);
            }
        }

        public void Clear() {
            if ( BubbleEventHandler != null ) {
                // The invocation list is copied first, so unsubscribing inside the loop does not
                // disturb the iteration. A handler subscribed twice is removed once per occurrence
                // unless it is reserved.
                Delegate[] dels = BubbleEventHandler.GetInvocationList();
                for ( int i=0 ;i<dels.Length;i++ ) {
                    if ( ! _reserved_callback_list.Contains(dels[i]) ) {
                        BubbleEventHandler -= (ProxyModelEventHandler)dels[i];
                    }
                }
            }
        }
    }
    
}
