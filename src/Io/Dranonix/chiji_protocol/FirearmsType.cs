/*
 * Firearm categories as sbyte numbered 11 to 15; there is no zero member, so a default value
 * matches no name.
 */
namespace io.dranonix.chiji_protocol
{
	public enum FirearmsType : sbyte
	{
		ASSAULT_RIFLE = 11,
		SNIPER_RIFLE = 12,
		SHOTGUN = 13,
		HANDGUN = 14,
		SUBMACHINE_GUN = 15,
	};
}
