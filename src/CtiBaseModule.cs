/*
 * Holds the player a module is bound to: Init stores the player and its entityUid, and Release
 * drops the player but keeps playerId.
 */
using Chiji.Game.Player;

public class CtiBaseModule {
	protected CtiAbstractPlayer entity;

	public CtiAbstractPlayer Entity{
		get{return entity;}
	}

	protected int playerId;

	public int PlayerId{
		get{return playerId;}
	}

    public virtual void Init(CtiAbstractPlayer entity)
	{
		this.entity = entity;
		playerId = entity.entityUid;
       
    }

    public virtual void Release()
    {
        entity = null;
    }

}
