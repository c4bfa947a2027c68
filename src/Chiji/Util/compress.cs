/*
 * Packs vectors and floats into fixed-width integer bit fields and unpacks them again. Each fixed
 * struct turns a Vector3 into scaled, rounded integer fields (Load), packs those fields into one
 * int or long through BitfieldOp (ToI32/ToI64), and reverses both steps with FromI32/FromI64 and
 * Save. The Vector helpers chain the two halves, and packing and unpacking must visit the fields
 * in the same order. The configurable structs pack one value each into a caller-owned int and a
 * running offset, so several of them can share one int.
 */
using UnityEngine;

using Google.FlatBuffers;

namespace Chiji.Util
{
    /// <summary>
    /// Stores a unit direction in 32 bits: 11 bits each for x and z and 10 for y, which fills the
    /// whole int including its sign bit.
    /// </summary>
    public struct compressed_normlize_vector
    {
        const int ybits = 10;
        const float y_scale = (float)((1 << ybits) - 1);
        const float inverse_y_scale = 1 / y_scale;

        const int bits = 11;
        const float scale = (float)((1 << bits) - 1);
        const float inverse_scale = 1f / scale;

        const float minimum = -1f;
        const float maximum = 1f;
        public int integer_x;
        public int integer_z;
        public int integer_y;

        /// <summary>
        /// The input is normalized first, so its length is lost; each component is mapped from
        /// -1..1 to 0..1 and then rounded to the nearest step. For x = 0 the field becomes
        /// floor(0.5*2047 + 0.5) = 1024, which decodes to about 0.0005 rather than 0. A zero vector
        /// normalizes to zero in Unity, so every field takes its midpoint.
        /// </summary>
        public void Load(Vector3 vel)
        {
            Vector3 f = vel.normalized;
            float fx = (f.x - minimum) / 2f;
            float fz = (f.z - minimum) / 2f;
            float fy = (f.y - minimum) / 2f;
            integer_x = Mathf.FloorToInt(fx * scale + 0.5f);
            integer_z = Mathf.FloorToInt(fz * scale + 0.5f);
            integer_y = Mathf.FloorToInt(fy * y_scale + 0.5f);

        }

        /// <summary>
        /// Reverses the mapping in Load, integer / scale * 2 - 1, so x = 2047 gives 1 and x = 0
        /// gives -1.
        /// </summary>
        public void Save(ref Vector3 vel)
        {
            float fx = (float)integer_x * inverse_scale;
            float fz = (float)integer_z * inverse_scale;
            float fy = (float)integer_y * inverse_y_scale;
            float x = (float)(fx * 2 + minimum);
            float z = (float)(fz * 2 + minimum);
            float y = (float)(fy * 2 + minimum);
            vel.Set(x, y, z);
        }

        /// <summary>
        /// The fields go in the order x, z, y, and the same offset variable is passed by ref to
        /// each call, so FromI32 must read them back in exactly this order.
        /// </summary>
        public int ToI32()
        {
            int r = 0;
            int offset = 0;
            BitfieldOp.BitToI32(bits, (1 << bits) - 1, integer_x, ref r, ref offset);
            BitfieldOp.BitToI32(bits, (1 << bits) - 1, integer_z, ref r, ref offset);
            BitfieldOp.BitToI32(ybits, (1 << ybits) - 1, integer_y, ref r, ref offset);
            return r;
        }

        public void FromI32(int r)
        {
            int offset = 0;
            integer_x = BitfieldOp.BitFromI32(bits, (1 << bits) - 1, r, ref offset);
            integer_z = BitfieldOp.BitFromI32(bits, (1 << bits) - 1, r, ref offset);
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
    }

    /// <summary>
    /// Stores a position in hundredths across 64 bits: 20 bits each for x and z, 16 for y, and an
    /// 8-bit data field.
    /// </summary>
    public struct compressed_64bit_postion
    {
        const int ybits = 16;
        const int bits = 20;
        const int bbits = 8;
        const float precision = 100f;
        const float inverse_precision = 1 / 100f;
        const float xz_maximum = 1048575f;
        const float y_maximum = 65535f;

        public int integer_x;
        public int integer_z;
        public int integer_y;
        public int integer_data;


        /// <summary>
        /// Components are clamped to the largest field value before rounding, so x and z cover
        /// 0..10485.75 and y covers 0..655.35, and negative values become 0. For example x = 12.345
        /// becomes floor(1234.5 + 0.5) = 1235 and decodes as 12.35.
        /// </summary>
        public void Load(Vector3 vel, int date = 0)
        {
            integer_x = Mathf.FloorToInt(Mathf.Clamp(vel.x * precision, 0, xz_maximum) + 0.5f);
            integer_z = Mathf.FloorToInt(Mathf.Clamp(vel.z * precision, 0, xz_maximum) + 0.5f);
            integer_y = Mathf.FloorToInt(Mathf.Clamp(vel.y * precision, 0, y_maximum) + 0.5f);
            integer_data = date;
        }
        public void Save(ref Vector3 vel)
        {
            float x = integer_x * inverse_precision;
            float z = integer_z * inverse_precision;
            float y = integer_y * inverse_precision;
            vel.Set(x, y, z);
        }

        /// <summary>
        /// The order is x, z, y, data, for 20+20+16+8 = 64 bits, and FromI64 reads the fields back
        /// in the same sequence.
        /// </summary>
        public long ToI64()
        {
            long r = 0;
            int offset = 0;
            BitfieldOp.BitToI64(bits, (1 << bits) - 1, integer_x, ref r, ref offset);
            BitfieldOp.BitToI64(bits, (1 << bits) - 1, integer_z, ref r, ref offset);
            BitfieldOp.BitToI64(ybits, (1 << ybits) - 1, integer_y, ref r, ref offset);
            BitfieldOp.BitToI64(bbits, (1 << bbits) - 1, integer_data, ref r, ref offset);
            return r;
        }

        public void FromI64(long r)
        {
            int offset = 0;
            integer_x = (int)BitfieldOp.BitFromI64(bits, (1 << bits) - 1, r, ref offset);
            integer_z = (int)BitfieldOp.BitFromI64(bits, (1 << bits) - 1, r, ref offset);
            integer_y = (int)BitfieldOp.BitFromI64(ybits, (1 << ybits) - 1, r, ref offset);
            integer_data = (int)BitfieldOp.BitFromI64(bbits, (1 << bbits) - 1, r, ref offset);
        }

        public long VectorToI64(Vector3 v, int data = 0) { Load(v, data); return ToI64(); }

        public Vector3 FromI64ToVector(long r)
        {
            FromI64(r);
            Vector3 v = Vector3.zero;
            Save(ref v);
            return v;
        }
    }

    /// <summary>
    /// Uses the same hundredths scheme in one int, with 10 bits per axis and a 2-bit data field, so
    /// each axis covers only 0..10.23 and a negative component is clamped to 0.
    /// </summary>
    public struct compressed_32bit_delta_postion
    {
        const int ybits = 10;
        const int bits = 10;
        const int bbits = 2;
        const float precision = 100;
        const float inverse_precision = 1 / 100f;
        const float xz_maximum = (float)((1 << bits) - 1);
        const float y_maximum = (float)((1 << ybits) - 1);

        public int integer_x;
        public int integer_z;
        public int integer_y;
        public int integer_data;


        /// <summary>
        /// Clamping to 1023 before rounding keeps each axis inside its 10-bit field; for example
        /// 3.5 becomes 350.
        /// </summary>
        public void Load(Vector3 vel, int data = 0)
        {
            integer_x = Mathf.FloorToInt(Mathf.Clamp(vel.x * precision, 0f, xz_maximum) + 0.5f);
            integer_z = Mathf.FloorToInt(Mathf.Clamp(vel.z * precision, 0f, xz_maximum) + 0.5f);
            integer_y = Mathf.FloorToInt(Mathf.Clamp(vel.y * precision, 0f, y_maximum) + 0.5f);
            integer_data = data;
        }
        public void Save(ref Vector3 vel)
        {
            float x = (float)(integer_x * inverse_precision);
            float z = (float)(integer_z * inverse_precision);
            float y = (float)(integer_y * inverse_precision);
            vel.Set(x, y, z);
        }

        /// <summary>
        /// The order is x, z, y, data, for 10+10+10+2 = 32 bits, and FromI32 reads the fields in
        /// the same order.
        /// </summary>
        public int ToI32()
        {
            int r = 0;
            int offset = 0;
            BitfieldOp.BitToI32(bits, (1 << bits) - 1, integer_x, ref r, ref offset);
            BitfieldOp.BitToI32(bits, (1 << bits) - 1, integer_z, ref r, ref offset);
            BitfieldOp.BitToI32(ybits, (1 << ybits) - 1, integer_y, ref r, ref offset);
            BitfieldOp.BitToI32(bbits, (1 << bbits) - 1, integer_data, ref r, ref offset);
            return r;
        }

        public void FromI32(int r)
        {
            int offset = 0;
            integer_x = BitfieldOp.BitFromI32(bits, (1 << bits) - 1, r, ref offset);
            integer_z = BitfieldOp.BitFromI32(bits, (1 << bits) - 1, r, ref offset);
            integer_y = BitfieldOp.BitFromI32(ybits, (1 << ybits) - 1, r, ref offset);
            integer_data = BitfieldOp.BitFromI32(bbits, (1 << bbits) - 1, r, ref offset);
        }

        public int VectorToI32(Vector3 v, int data = 0) { Load(v, data); return ToI32(); }

        public Vector3 FromI32ToVector(int r)
        {
            FromI32(r);
            Vector3 v = Vector3.zero;
            Save(ref v);
            return v;
        }


    }

    /// <summary>
    /// Quantizes a float in [min, max] to a given number of bits. The value is packed into a
    /// caller's int at the caller's offset, so several fields can be chained into one int.
    /// </summary>
    public struct compressed_32bit_float
    {
        int _integer_value;
        int _bits;
        float _scale;
        float _inverse_scale;
        float _max;
        float _min;

        public compressed_32bit_float(int bits, float min, float max)
        {
            _integer_value = 0;
            _bits = bits;
            _scale = (float)((1 << _bits) - 1);
            _inverse_scale = 1f / _scale;
            _min = min;
            _max = max;
        }

        /// <summary>
        /// With bits = 8, min = 0 and max = 10 the scale is 255. Setting 5 stores floor(0.5*255 +
        /// 0.5) = 128, and reading gives 128/255*10, about 5.02. The setter clamps out-of-range
        /// input to min or max before mapping.
        /// </summary>
        public float Value
        {
            get
            {
                float v = _integer_value * _inverse_scale * (_max - _min) + _min;
                return v;
            }
            set
            {
                value = Mathf.Clamp(value, _min, _max);
                float v = (value - _min) / (_max - _min);
                _integer_value = Mathf.FloorToInt(v * _scale + 0.5f);
            }
        }


        /// <summary>
        /// The caller owns r and offset and must read with FromI32 in the same order the values
        /// were written.
        /// </summary>
        public void ToI32(ref int r, ref int offset)
        {
            BitfieldOp.BitToI32(_bits, (1 << _bits) - 1, _integer_value, ref r, ref offset);
        }

        public void FromI32(int r, ref int offset)
        {
            _integer_value = BitfieldOp.BitFromI32(_bits, (1 << _bits) - 1, r, ref offset);
        }
    }

    /// <summary>
    /// Stores a sign bit plus a magnitude of bits - 1 bits, so the magnitude range 0..maxAbs is
    /// symmetric around zero.
    /// </summary>
    public struct compressed_32bit_float_step
    {
        int _pos;
        int _integer_value;

        int _bits;
        float _scale;
        float _inverse_scale;
        float _maxAbs;

        public compressed_32bit_float_step(int bits, float maxAbs)
        {
            _pos = 0;
            _integer_value = 0;
            _bits = bits - 1;
            _scale = (float)((1 << _bits) - 1);
            _inverse_scale = 1f / _scale;
            _maxAbs = maxAbs;
        }

        /// <summary>
        /// With bits = 8 and maxAbs = 4 the magnitude uses 7 bits and a scale of 127. Setting -1
        /// stores _pos = 0 and floor(31.75 + 0.5) = 32, which reads back as about -1.008. Zero gets
        /// _pos = 0, so it reads back as -0.
        /// </summary>
        public float Value
        {
            get
            {
                float v = _integer_value * _inverse_scale * _maxAbs;

                return _pos == 1 ? v : -v;
            }
            set
            {
                _pos = value > 0 ? 1 : 0;

                value = Mathf.Clamp(Mathf.Abs(value), 0, _maxAbs);

                _integer_value = Mathf.FloorToInt(value * _scale + 0.5f);
            }
        }


        /// <summary>
        /// The sign bit is written before the magnitude, and FromI32 reads them back in that order.
        /// </summary>
        public void ToI32(ref int r, ref int offset)
        {
            BitfieldOp.BitToI32(1, 1, _pos, ref r, ref offset);
            BitfieldOp.BitToI32(_bits, (1 << _bits) - 1, _integer_value, ref r, ref offset);
        }

        public void FromI32(int r, ref int offset)
        {
            _pos = BitfieldOp.BitFromI32(1, 1, r, ref offset);
            _integer_value = BitfieldOp.BitFromI32(_bits, (1 << _bits) - 1, r, ref offset);
        }
    }

    /// <summary>
    /// Holds an integer cut to its low bits bits, packed the same way as the float fields.
    /// </summary>
    public struct compressed_32bit_int
    {
        int _integer_value;
        int _bits;
        int _mask;

        public compressed_32bit_int(int bits)
        {
            _integer_value = 0;
            _bits = bits;
            _mask = (1 << _bits) - 1;
        }

        public int Value
        {
            get
            {
                return _integer_value;
            }
            // Masking keeps only the low bits. With bits = 8, 300 becomes 44 and -1 becomes 255,
            // so negative numbers do not survive.
            set
            {
                value = value & _mask;
                _integer_value = value;
            }
        }

        public void ToI32(ref int r, ref int offset)
        {
            BitfieldOp.BitToI32(_bits, (1 << _bits) - 1, _integer_value, ref r, ref offset);
        }

        public void FromI32(int r, ref int offset)
        {
            _integer_value = BitfieldOp.BitFromI32(_bits, (1 << _bits) - 1, r, ref offset);
        }
    }

}
