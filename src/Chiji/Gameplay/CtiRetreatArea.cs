/*
 * Spawns a scaled range effect in the world each time the server reports a safe-area retreat.
 * Start fetches the chiji proxy model handler, subscribes OnRetreatPoint to its
 * SYNC_EVT_SAFE_AREA_RETREAT event and loads the poisonRange prefab, and OnDestroy removes that
 * same subscription.
 */
namespace Chiji.Gameplay
{
    using Game.Player;
    using Game;
    using Io.Dranonix.ChijiProtocol.Pb;
    using Chiji.cache.proxy_model;
    using Chiji.Network;
    using SA.Common;
    using UnityEngine;

    public class CtiRetreatArea : MonoBehaviour
    {
        
        private GameObject                          mPrefab = null;
        private ProxyModelHandler                   mProxyModelHandler = null;
        private float cfSize = 0.125f;

        private void Start()
        {
            mProxyModelHandler = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            // Subscribe Server Event Handlers
            mProxyModelHandler.eventHandlers[ ( int )EventId.SYNC_EVT_SAFE_AREA_RETREAT ].BubbleEventHandler += OnRetreatPoint;

            mPrefab = Singleton<ResourceManager>.instance.GetPrefab( "Exporter/Common/Effect/poisonRange", false );
        }
        private void OnRetreatPoint( Chiji.Network.ProxyModelUpdateEvent bubbleEvent )
        {
            // The event payload is taken to be a SafeZoneDTO, and the direct cast throws if it is
            // another type.
            SafeZoneDTO dto = ( SafeZoneDTO )bubbleEvent.updateObj;

            if ( null != mPrefab )
            {
                Vector3 position = new Vector3( dto.SafeZoneCenterX, dto.SafeZoneCenterY, dto.SafeZoneCenterZ );
                position = CommonUtility.GetTerrainPosition( position, 3.0f );
                // Only X and Z scale with the radius: for example, a radius of 400 gives a scale
                // of (50, 1, 50).
                Vector3 scale = new Vector3( dto.SafeZoneRadius * cfSize, 1, dto.SafeZoneRadius * cfSize );
                // A new instance is created for each event, and this class neither keeps nor
                // destroys it.
                GameObject go = GameObject.Instantiate<GameObject>( mPrefab, position, Quaternion.identity );
                go.transform.localScale = scale;
            }
        }
        private void OnDestroy()
        {
            // Skips the removal when Start never assigned the handler, since no subscription was
            // made then.
            if ( null != mProxyModelHandler )
            {
                mProxyModelHandler.eventHandlers[ ( int )EventId.SYNC_EVT_SAFE_AREA_RETREAT ].BubbleEventHandler -= OnRetreatPoint;
            }
        }
    }
}
