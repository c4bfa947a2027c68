namespace Chiji.Game.Entity
{
    /// <summary>Who drives an entity's state: this client (local), the server (remote), or nobody yet.</summary>
    public enum SyncEntityState
    {
        e_Unname_Entity = 0,
        e_Local_Entity,
        e_Remote_Entity,
        /// <summary>A vehicle driven by this client: it sends the vehicle's snapshots.</summary>
        SyncState_Master,
        /// <summary>A vehicle this client rides in without driving it.</summary>
        SyncState_Member,
    }
}
