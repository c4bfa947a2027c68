using System;

namespace Chiji.Game.Player
{
	/// <summary>
	/// Handle around a player entity. With a null player it is invalid, uid is 0 and the host flags
	/// stay false.
	/// </summary>
	public class CtiPlayerHandle
	{
		// Player Object Instance
		private CtiAbstractPlayer m_playerEnt = null;

		public string name;
		public int nation;

		// It is host player.
		private bool m_isHost;
		// It is host player's team.
		private bool m_isHostTeam;

		public bool pendingRemove;

		// construct
		public CtiPlayerHandle(CtiAbstractPlayer player, bool isHost, bool isHostTeam)
		{
			if (player != null)
			{
				m_playerEnt = player;
				m_isHost = isHost;
				m_isHostTeam = isHostTeam;

				// Back-link so the player entity can reach its handle.
				player.Owner = this;
			}
		}

		// get the player entity instance
		public CtiAbstractPlayer playerEntity
		{
			get { return m_playerEnt; }
		}

		// get the player activity instance
		public Chiji.Game.Entity.IEntityActivity entityActivity
		{
			get { return (m_playerEnt != null) ? m_playerEnt.entityActivity : null;}
		}

		public bool isHost
		{
			get{ return m_isHost; }
		}

		public bool IsHostTeam
		{
			get{ return m_isHostTeam; }
		}
		
		private bool m_hasSignaled = false;

		public bool HasSignaled
		{
			get{ return m_hasSignaled; }
			set{ m_hasSignaled = value; }
		}

		// get the unique id of the player entity
		public int uid
		{
			get{ return (m_playerEnt != null) ? m_playerEnt.entityUid : 0; }
		}

		public bool isValid
		{
			get { return !(m_playerEnt == null); }
		}
	};
}
