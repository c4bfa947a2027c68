/*
 * Zigzag-maps shorts so small values of either sign get small codes (0→0, -1→1, 1→2), and packs
 * two codes into one int, a in the high half.
 */
namespace Chiji.Util
{
    public static class CtiBitUtility
    {
        public static short ZigZag_Encode(short val)
        {
            return (short) ((val >> 0xf) ^ (val << 1));
        }

        public static short ZigZag_Decode(short val)
        {
            return (short) (((ushort) val >> 1) ^ -(val & 1));
        }

        public static int PackShort2Int(short a, short b)
        {
            // b's code is cast to ushort so a code with its top bit set does not sign-extend over
            // a's half.
            return ((ZigZag_Encode(a) << 0x10) | (ushort) ZigZag_Encode(b));
        }

        public static void UnpackInt2Short(int val, out short a, out short b)
        {
            a = ZigZag_Decode((short) (val >> 0x10));
            b = ZigZag_Decode((short) val);
        }
    }
}
