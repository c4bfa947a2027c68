/*
 * Turns the client's own state, and the vehicles it drives, into bytes and back. Every write and
 * read takes a shared offset and leaves it just past what it handled, so calls can be chained in
 * one buffer. The flag byte goes first and tells read whether a vehicle list follows it and
 * whether a CRC ends the record, so write and read must keep the same field order. Without flags a
 * snapshot takes 23 bytes; flag 3 with two vehicles adds 2 + 2 × 28 + 4, for 85.
 */
using Calrorel;

namespace Chiji.Network
{
    /// <summary>
    /// State of a vehicle that the sending client drives.
    /// Wire form (little-endian): uid:int, pos:long, velocity:int, quat:int, param0:int, param1:int.
    /// </summary>
    public class z_VehicleData
    {
        public int uid;
        /// <summary>
        /// The only 8-byte field, which makes a vehicle record 4 + 8 + 4 × 4 = 28 bytes.
        /// </summary>
        public long pos;
        public int velocity;
        public int quat;
        public int param0;
        public int param1;

        /// <summary>
        /// The buffer must have 28 bytes free from offset, and offset ends 28 bytes further on.
        /// </summary>
        public void write(byte[] buffer, ref int offset)
        {
            BufferUtility.PutInt(buffer, offset, uid); offset += 4;
            BufferUtility.PutLong(buffer, offset, pos); offset += 8;
            BufferUtility.PutInt(buffer, offset, velocity); offset += 4;
            BufferUtility.PutInt(buffer, offset, quat); offset += 4;
            BufferUtility.PutInt(buffer, offset, param0); offset += 4;
            BufferUtility.PutInt(buffer, offset, param1); offset += 4;
        }

        /// <summary>
        /// Mirrors write field for field, so a change to the order or width of a field in one must
        /// be made in the other.
        /// </summary>
        public void read(byte[] buffer, ref int offset)
        {
            uid = BufferUtility.GetInt(buffer, offset); offset += 4;
            pos = BufferUtility.GetLong(buffer, offset); offset += 8;
            velocity = BufferUtility.GetInt(buffer, offset); offset += 4;
            quat = BufferUtility.GetInt(buffer, offset); offset += 4;
            param0 = BufferUtility.GetInt(buffer, offset); offset += 4;
            param1 = BufferUtility.GetInt(buffer, offset); offset += 4;
        }
    }

    /// <summary>
    /// The client's own state, sent with each CMDMessage: the host player's packed position (with its player
    /// state), rotation, velocity, view direction and motion state; with flag bit 1 the vehicles it drives, with
    /// flag bit 2 the static-data CRC.
    /// Wire form (little-endian): flag:byte, [count:ushort, count z_VehicleData], pos:long, quat:int,
    /// velocity:int, view:int, playerMotionState:short, [crcData:int].
    /// </summary>
    public class z_ClientSyncSnapshot
    {
        /// <summary>
        /// These are bits of flag; both may be set at once, and each adds its part to the record
        /// only when set.
        /// </summary>
        public const byte c_flag_vehicle_data = 1;
        public const byte c_flag_crc_data = 2;

        public byte flag;
        public z_VehicleData[] vehicleData;
        public long pos;
        public int quat;
        public int velocity;
        public int view;
        public short playerMotionState;
        public int crcData;

        public void write(byte[] buffer, ref int offset)
        {
            // Written first because read needs it to know whether the vehicle count follows.
            buffer[offset++] = flag;
            if ((flag & c_flag_vehicle_data) != 0)
            {
                // A null array is written as count 0, which read turns into an empty array rather
                // than null.
                int count = vehicleData != null ? vehicleData.Length : 0;
                BufferUtility.PutUShort(buffer, offset, (ushort)count); offset += 2;
                // Null entries are written as all-zero vehicles, so the record still holds exactly
                // count entries.
                for (int i = 0; i < count; ++i)
                {
                    (vehicleData[i] ?? new z_VehicleData()).write(buffer, ref offset);
                }
            }
            // The fixed part always follows the optional vehicle list, whatever the flag.
            BufferUtility.PutLong(buffer, offset, pos); offset += 8;
            BufferUtility.PutInt(buffer, offset, quat); offset += 4;
            BufferUtility.PutInt(buffer, offset, velocity); offset += 4;
            BufferUtility.PutInt(buffer, offset, view); offset += 4;
            BufferUtility.PutShort(buffer, offset, playerMotionState); offset += 2;
            if ((flag & c_flag_crc_data) != 0)
            {
                BufferUtility.PutInt(buffer, offset, crcData); offset += 4;
            }
        }

        public void read(byte[] buffer, ref int offset)
        {
            flag = buffer[offset++];
            // Cleared first so that an instance read again does not keep vehicles from an earlier
            // record when bit 1 is off.
            vehicleData = null;
            if ((flag & c_flag_vehicle_data) != 0)
            {
                // An unsigned 16-bit count, so 0 to 65535 vehicles.
                int count = BufferUtility.GetUShort(buffer, offset); offset += 2;
                vehicleData = new z_VehicleData[count];
                for (int i = 0; i < count; ++i)
                {
                    vehicleData[i] = new z_VehicleData();
                    vehicleData[i].read(buffer, ref offset);
                }
            }
            pos = BufferUtility.GetLong(buffer, offset); offset += 8;
            quat = BufferUtility.GetInt(buffer, offset); offset += 4;
            velocity = BufferUtility.GetInt(buffer, offset); offset += 4;
            view = BufferUtility.GetInt(buffer, offset); offset += 4;
            playerMotionState = BufferUtility.GetShort(buffer, offset); offset += 2;
            // Reset for the same reason: without bit 2 the record carries no CRC.
            crcData = 0;
            if ((flag & c_flag_crc_data) != 0)
            {
                crcData = BufferUtility.GetInt(buffer, offset); offset += 4;
            }
        }
    }
}
