/*
 * Packs a rotation and a velocity into one 32-bit int each, and unpacks them. Each struct holds
 * its integer fields between the two steps: Load turns floats into integers, ToI32 packs those
 * integers into bits through BitfieldOp (lowest bits first), and FromI32 followed by Save reverses
 * this. QuaternionToI32 and FromI32ToQuaternion chain both steps. The quaternion uses 2 + 3 × 10
 * bits and the velocity 11 + 11 + 10, so each fills all 32 bits and its last field reaches the
 * sign bit.
 */
using UnityEngine;

namespace Chiji.Util
{
    /// <summary>
    /// A rotation in 32 bits, as snapshots and proxy models carry it: the index of the largest component (2 bits)
    /// and the other three components (10 bits each, in [-1/sqrt 2, 1/sqrt 2]); the largest is rebuilt from the
    /// unit length, with its sign made positive (q and -q are the same rotation).
    /// </summary>
    public struct compressed_quaternion
    {
        /// <summary>
        /// 10 bits give 1023 steps across [-0.7071, 0.7071], about 0.0014 apart.
        /// </summary>
        const int bits = 10;
        const float scale = (float)((1 << bits) - 1);
        const float inverse_scale = 1f / scale;
        /// <summary>
        /// The bound holds because any component that is not the largest satisfies 2c² ≤ 1 in a
        /// unit quaternion.
        /// </summary>
        const float minimum = -0.70710678f;
        const float maximum = 0.70710678f;

        /// <summary>
        /// Holds 0 to 3, indexing x, y, z, w in the order Load lists them.
        /// </summary>
        public int largest;
        public int integer_a;
        public int integer_b;
        public int integer_c;

        public void Load(Quaternion q)
        {
            float[] c = { q.x, q.y, q.z, q.w };
            float len = Mathf.Sqrt(c[0] * c[0] + c[1] * c[1] + c[2] * c[2] + c[3] * c[3]);
            // A near-zero quaternion cannot be normalised, so identity is used instead, and
            // largest becomes 3.
            if (len < 1e-6f)
            {
                c[0] = 0; c[1] = 0; c[2] = 0; c[3] = 1; len = 1;
            }
            // Because the comparison is strict, ties keep the lower index.
            largest = 0;
            for (int i = 1; i < 4; i++)
            {
                if (Mathf.Abs(c[i]) > Mathf.Abs(c[largest]))
                    largest = i;
            }
            // Flipping every component keeps the rotation and makes the largest positive, which
            // Save's positive root assumes.
            float sign = c[largest] < 0 ? -1f : 1f;
            float[] rest = new float[3];
            int n = 0;
            for (int i = 0; i < 4; i++)
            {
                if (i != largest)
                    rest[n++] = c[i] * sign / len;
            }
            // For example, identity gives largest 3 and rest all 0; Encode(0) gives 0.5 × 1023 +
            // 0.5 → 512, and Decode(512) ≈ 0.0007.
            integer_a = Encode(rest[0]);
            integer_b = Encode(rest[1]);
            integer_c = Encode(rest[2]);
        }

        public void Save(ref Quaternion q)
        {
            float a = Decode(integer_a), b = Decode(integer_b), d = Decode(integer_c);
            // Rounding can push the sum past 1, and Max keeps the square root from becoming NaN.
            float w = Mathf.Sqrt(Mathf.Max(0f, 1f - a * a - b * b - d * d));
            float[] c = new float[4];
            int n = 0;
            float[] rest = { a, b, d };
            // The three stored values refill the slots other than largest in the same order in
            // which Load took them.
            for (int i = 0; i < 4; i++)
                c[i] = i == largest ? w : rest[n++];
            q = new Quaternion(c[0], c[1], c[2], c[3]);
        }

        public int ToI32()
        {
            int r = 0;
            int offset = 0;
            // The layout is bits 0–1 largest, 2–11 a, 12–21 b and 22–31 c.
            BitfieldOp.BitToI32(2, 3, largest, ref r, ref offset);
            BitfieldOp.BitToI32(bits, (1 << bits) - 1, integer_a, ref r, ref offset);
            BitfieldOp.BitToI32(bits, (1 << bits) - 1, integer_b, ref r, ref offset);
            BitfieldOp.BitToI32(bits, (1 << bits) - 1, integer_c, ref r, ref offset);
            return r;
        }

        public void FromI32(int r)
        {
            int offset = 0;
            largest = BitfieldOp.BitFromI32(2, 3, r, ref offset);
            integer_a = BitfieldOp.BitFromI32(bits, (1 << bits) - 1, r, ref offset);
            integer_b = BitfieldOp.BitFromI32(bits, (1 << bits) - 1, r, ref offset);
            integer_c = BitfieldOp.BitFromI32(bits, (1 << bits) - 1, r, ref offset);
        }

        public int QuaternionToI32(Quaternion q)
        {
            Load(q);
            return ToI32();
        }

        public Quaternion FromI32ToQuaternion(int r)
        {
            FromI32(r);
            // This is only a start value, because Save overwrites all four components.
            Quaternion q = Quaternion.identity;
            Save(ref q);
            return q;
        }

        static int Encode(float v)
        {
            float f = (Mathf.Clamp(v, minimum, maximum) - minimum) / (maximum - minimum);
            return Mathf.FloorToInt(f * scale + 0.5f);
        }

        static float Decode(int i)
        {
            return i * inverse_scale * (maximum - minimum) + minimum;
        }
    }

    /// <summary>
    /// A velocity in 32 bits: x and z in 11 bits, y in 10 bits, each a sign bit and a magnitude up to
    /// maximum (m/s), clamped beyond.
    /// </summary>
    public struct compressed_linear_velocity
    {
        /// <summary>
        /// x and z get 1 sign bit and 10 magnitude bits (1023 steps over 0 to 64, about 0.063 m/s
        /// apart); y gets 9 magnitude bits (511 steps, about 0.125 m/s).
        /// </summary>
        const int xzbits = 11;
        const int ybits = 10;
        const float maximum = 64f;

        public int integer_x;
        public int integer_z;
        public int integer_y;

        public void Load(Vector3 vel)
        {
            integer_x = Encode(vel.x, xzbits);
            integer_z = Encode(vel.z, xzbits);
            integer_y = Encode(vel.y, ybits);
        }

        public void Save(ref Vector3 vel)
        {
            // Set takes x, y, z, so y goes in the middle even though it is packed last.
            vel.Set(Decode(integer_x, xzbits), Decode(integer_y, ybits), Decode(integer_z, xzbits));
        }

        public int ToI32()
        {
            int r = 0;
            int offset = 0;
            // The layout is bits 0–10 x, 11–21 z and 22–31 y.
            BitfieldOp.BitToI32(xzbits, (1 << xzbits) - 1, integer_x, ref r, ref offset);
            BitfieldOp.BitToI32(xzbits, (1 << xzbits) - 1, integer_z, ref r, ref offset);
            BitfieldOp.BitToI32(ybits, (1 << ybits) - 1, integer_y, ref r, ref offset);
            return r;
        }

        public void FromI32(int r)
        {
            int offset = 0;
            integer_x = BitfieldOp.BitFromI32(xzbits, (1 << xzbits) - 1, r, ref offset);
            integer_z = BitfieldOp.BitFromI32(xzbits, (1 << xzbits) - 1, r, ref offset);
            integer_y = BitfieldOp.BitFromI32(ybits, (1 << ybits) - 1, r, ref offset);
        }

        public int VectorToI32(Vector3 v)
        {
            Load(v);
            return ToI32();
        }

        public Vector3 FromI32ToVector(int r)
        {
            FromI32(r);
            Vector3 v = Vector3.zero;
            Save(ref v);
            return v;
        }

        // sign in the lowest bit, magnitude above it
        static int Encode(float v, int bits)
        {
            int magBits = bits - 1;
            float magScale = (float)((1 << magBits) - 1);
            // For example, -3.2 at 11 bits gives 3.2 / 64 × 1023 + 0.5 → 51, stored as (51 << 1) |
            // 1 = 103; that decodes back to -3.19.
            int mag = Mathf.FloorToInt(Mathf.Clamp(Mathf.Abs(v), 0f, maximum) / maximum * magScale + 0.5f);
            return (mag << 1) | (v < 0 ? 1 : 0);
        }

        static float Decode(int i, int bits)
        {
            int magBits = bits - 1;
            float magScale = (float)((1 << magBits) - 1);
            float mag = (i >> 1) / magScale * maximum;
            return (i & 1) != 0 ? -mag : mag;
        }
    }
}
