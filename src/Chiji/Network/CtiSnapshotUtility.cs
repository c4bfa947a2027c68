namespace Chiji.Network
{
    /// <summary>Turns the server's per-entity snapshots into the frame data the activities interpolate.</summary>
    public static class CtiSnapshotUtility
    {
        public static void BuildSnapshot(z_ServerSnapShot snapshot, CtiSnapShotData data)
        {
            data.position = snapshot.pos;
            data.rotation = snapshot.quat;
            data.LinearVel = snapshot.velocity;
            data.param0 = snapshot.param0;
            data.param1 = snapshot.param1;
        }
    }
}
