/*
 * Channel codes as short values in separate bands, 1 to 4, login at 12 and time sync at 31 to 38,
 * while 0 names no member.
 */
namespace io.dranonix.common_protocol
{
	public enum Channel : short
	{
		E_ERROR								= 1,
		E_PM_DATA							= 2,
		E_PM_UPDATE							= 3,
		E_FETCH_PM							= 4,
		// login
		E_LOGIN								= 12,
		// time sync
		E_START_SYNC_TIME					= 31,
		E_SYNC_TIME							= 32,
		E_PING_TIME							= 33,
		E_RAKNET_START_SYNC_TIME			= 34,
		E_RAKNET_SYNC_TIME					= 35,
		E_RAKNET_PING_TIME					= 36,
		E_RAKNET_HANDSHAKE_REQ				= 37,
		E_RAKNET_HANDSHAKE_ACK				= 38,

	};
}
