using Calrorel;

namespace Chiji.Network
{
    /// <summary>
    /// One entity's state in a server frame: the uid and the packed values the entity's owner sent in its client
    /// snapshot (compressed_64bit_postion with the player state, compressed quaternion, compressed linear velocity,
    /// and two entity-specific words: a player's view direction and motion state, a vehicle's own parameters).
    /// Wire form (little-endian): Uid:int, pos:long, quat:int, velocity:int, param0:int, param1:int.
    /// </summary>
    public class z_ServerSnapShot
    {
        public const int c_size = 4 + 8 + 4 + 4 + 4 + 4;

        public int Uid;
        public long pos;
        public int quat;
        public int velocity;
        public int param0;
        public int param1;

        public void write(byte[] buffer, ref int offset)
        {
            BufferUtility.PutInt(buffer, offset, Uid); offset += 4;
            BufferUtility.PutLong(buffer, offset, pos); offset += 8;
            BufferUtility.PutInt(buffer, offset, quat); offset += 4;
            BufferUtility.PutInt(buffer, offset, velocity); offset += 4;
            BufferUtility.PutInt(buffer, offset, param0); offset += 4;
            BufferUtility.PutInt(buffer, offset, param1); offset += 4;
        }

        public void read(byte[] buffer, ref int offset)
        {
            Uid = BufferUtility.GetInt(buffer, offset); offset += 4;
            pos = BufferUtility.GetLong(buffer, offset); offset += 8;
            quat = BufferUtility.GetInt(buffer, offset); offset += 4;
            velocity = BufferUtility.GetInt(buffer, offset); offset += 4;
            param0 = BufferUtility.GetInt(buffer, offset); offset += 4;
            param1 = BufferUtility.GetInt(buffer, offset); offset += 4;
        }
    }

    /// <summary>
    /// The battle server's frame snapshot (message E_CMD1_SYNC): the server frame and time, and the state of every
    /// entity the receiver sees in that frame.
    /// Wire form (little-endian): ServerFrameNo:int, ServerTime:int, count:ushort, then count z_ServerSnapShot.
    /// </summary>
    public class z_SyncSnapShot
    {
        public int ServerFrameNo;
        public int ServerTime;
        public z_ServerSnapShot[] Snapshots = new z_ServerSnapShot[0];

        public int SnapshotsLength
        {
            get { return Snapshots != null ? Snapshots.Length : 0; }
        }

        /// <summary>Bytes that write() needs for this snapshot.</summary>
        public int size
        {
            get { return 4 + 4 + 2 + SnapshotsLength * z_ServerSnapShot.c_size; }
        }

        public void write(byte[] buffer, ref int offset)
        {
            BufferUtility.PutInt(buffer, offset, ServerFrameNo); offset += 4;
            BufferUtility.PutInt(buffer, offset, ServerTime); offset += 4;
            int count = SnapshotsLength;
            BufferUtility.PutUShort(buffer, offset, (ushort)count); offset += 2;
            for (int i = 0; i < count; ++i)
            {
                (Snapshots[i] ?? new z_ServerSnapShot()).write(buffer, ref offset);
            }
        }

        public void read(byte[] buffer, ref int offset)
        {
            ServerFrameNo = BufferUtility.GetInt(buffer, offset); offset += 4;
            ServerTime = BufferUtility.GetInt(buffer, offset); offset += 4;
            int count = BufferUtility.GetUShort(buffer, offset); offset += 2;
            Snapshots = new z_ServerSnapShot[count];
            for (int i = 0; i < count; ++i)
            {
                Snapshots[i] = new z_ServerSnapShot();
                Snapshots[i].read(buffer, ref offset);
            }
        }
    }
}
