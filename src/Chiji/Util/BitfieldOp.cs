namespace Chiji.Util
{
    /// <summary>
    /// Packs small unsigned fields one after the other into an int or a long (lowest bits first), as the
    /// compressors of compress.cs use it; offset is the bit position of the next field.
    /// </summary>
    public static class BitfieldOp
    {
        public static void BitToI32(int bits, int mask, int value, ref int r, ref int offset)
        {
            r |= (value & mask) << offset;
            offset += bits;
        }

        public static int BitFromI32(int bits, int mask, int r, ref int offset)
        {
            int v = (int)(((uint)r >> offset) & (uint)mask);
            offset += bits;
            return v;
        }

        public static void BitToI64(int bits, long mask, long value, ref long r, ref int offset)
        {
            r |= (value & mask) << offset;
            offset += bits;
        }

        public static long BitFromI64(int bits, long mask, long r, ref int offset)
        {
            long v = (long)(((ulong)r >> offset) & (ulong)mask);
            offset += bits;
            return v;
        }
    }
}
