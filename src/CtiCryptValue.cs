/*
 * Holds an integer or a real number with its bits stored XOR-ed with a key from a shared xorshift
 * generator, and each value draws a new key. Every conversion in and every operator result goes
 * through FromInteger or FromReal, so each one gets a fresh key; reading unmasks through
 * integerValue or realValue. A real operand makes arithmetic and comparison work in doubles.
 */
using System;

/// <summary>
/// A number kept obfuscated in memory (against memory editing): the value is stored XOR-ed with a key
/// that changes on every assignment. It holds either an integer (up to 64 bits) or a real number and
/// converts to and from int, long and float; arithmetic and comparisons work on the held value.
/// </summary>
public struct CtiCryptValue : IEquatable<CtiCryptValue>, IComparable<CtiCryptValue>
{
    private static long s_seed = 0x5DEECE66DL;

    private long m_key;
    private long m_data;
    private bool m_isReal;

    /// <summary>
    /// The right shift goes through ulong, so it is logical and brings in no copies of the sign
    /// bit.
    /// </summary>
    private static long NextKey()
    {
        // xorshift over a shared seed; the key only has to differ between values.
        long x = s_seed;
        x ^= x << 13;
        x ^= (long)((ulong)x >> 7);
        x ^= x << 17;
        s_seed = x;
        return x;
    }

    private static CtiCryptValue FromInteger(long v)
    {
        CtiCryptValue c = new CtiCryptValue();
        c.m_key = NextKey();
        c.m_data = v ^ c.m_key;
        c.m_isReal = false;
        return c;
    }

    private static CtiCryptValue FromReal(double v)
    {
        CtiCryptValue c = new CtiCryptValue();
        c.m_key = NextKey();
        // A real keeps the full bit pattern of its double, so a float stored and read back is
        // unchanged.
        c.m_data = BitConverter.DoubleToInt64Bits(v) ^ c.m_key;
        c.m_isReal = true;
        return c;
    }

    private long integerValue
    {
        // A real read as an integer is truncated toward zero, e.g. 2.9 gives 2 and -2.9 gives -2.
        get { return m_isReal ? (long)realValue : (m_data ^ m_key); }
    }

    private double realValue
    {
        get { return m_isReal ? BitConverter.Int64BitsToDouble(m_data ^ m_key) : (double)(m_data ^ m_key); }
    }

    // ---------------------------------------------------------------- conversions

    public static implicit operator CtiCryptValue(int v) { return FromInteger(v); }
    public static implicit operator CtiCryptValue(long v) { return FromInteger(v); }
    public static implicit operator CtiCryptValue(float v) { return FromReal(v); }
    public static implicit operator CtiCryptValue(double v) { return FromReal(v); }

    /// <summary>
    /// The cast narrows the 64-bit value, and in an unchecked context it keeps the low 32 bits,
    /// e.g. 4294967297 gives 1.
    /// </summary>
    public static implicit operator int(CtiCryptValue v) { return (int)v.integerValue; }
    public static implicit operator long(CtiCryptValue v) { return v.integerValue; }
    /// <summary>
    /// An integer above 2^24 may not fit a float exactly, e.g. 16777217 reads as 16777216.
    /// </summary>
    public static implicit operator float(CtiCryptValue v) { return (float)v.realValue; }

    public static explicit operator sbyte(CtiCryptValue v) { return (sbyte)v.integerValue; }
    public static explicit operator byte(CtiCryptValue v) { return (byte)v.integerValue; }
    public static explicit operator short(CtiCryptValue v) { return (short)v.integerValue; }
    public static explicit operator ushort(CtiCryptValue v) { return (ushort)v.integerValue; }
    public static explicit operator uint(CtiCryptValue v) { return (uint)v.integerValue; }

    // ---------------------------------------------------------------- arithmetic (integer when both are integers)

    public static CtiCryptValue operator +(CtiCryptValue a, CtiCryptValue b)
    {
        // Two integers add in 64 bits, while one real operand makes it a double sum, e.g. 3 + 0.5f
        // gives the real 3.5.
        return (a.m_isReal || b.m_isReal) ? FromReal(a.realValue + b.realValue) : FromInteger(a.integerValue + b.integerValue);
    }

    public static CtiCryptValue operator -(CtiCryptValue a, CtiCryptValue b)
    {
        return (a.m_isReal || b.m_isReal) ? FromReal(a.realValue - b.realValue) : FromInteger(a.integerValue - b.integerValue);
    }

    public static CtiCryptValue operator *(CtiCryptValue a, CtiCryptValue b)
    {
        return (a.m_isReal || b.m_isReal) ? FromReal(a.realValue * b.realValue) : FromInteger(a.integerValue * b.integerValue);
    }

    public static CtiCryptValue operator /(CtiCryptValue a, CtiCryptValue b)
    {
        // Integer division truncates (7 / 2 gives 3) and throws DivideByZeroException on a zero
        // divisor; with a real operand, 7 / 2.0 gives 3.5 and a zero divisor gives infinity or
        // NaN.
        return (a.m_isReal || b.m_isReal) ? FromReal(a.realValue / b.realValue) : FromInteger(a.integerValue / b.integerValue);
    }

    public static CtiCryptValue operator -(CtiCryptValue a)
    {
        return a.m_isReal ? FromReal(-a.realValue) : FromInteger(-a.integerValue);
    }

    /// <summary>
    /// Bitwise operators truncate real operands and always return an integer value.
    /// </summary>
    public static CtiCryptValue operator |(CtiCryptValue a, CtiCryptValue b) { return FromInteger(a.integerValue | b.integerValue); }
    public static CtiCryptValue operator &(CtiCryptValue a, CtiCryptValue b) { return FromInteger(a.integerValue & b.integerValue); }

    // ---------------------------------------------------------------- comparisons

    public static bool operator ==(CtiCryptValue a, CtiCryptValue b) { return a.Equals(b); }
    public static bool operator !=(CtiCryptValue a, CtiCryptValue b) { return !a.Equals(b); }
    public static bool operator <(CtiCryptValue a, CtiCryptValue b) { return a.CompareTo(b) < 0; }
    public static bool operator >(CtiCryptValue a, CtiCryptValue b) { return a.CompareTo(b) > 0; }
    public static bool operator <=(CtiCryptValue a, CtiCryptValue b) { return a.CompareTo(b) <= 0; }
    public static bool operator >=(CtiCryptValue a, CtiCryptValue b) { return a.CompareTo(b) >= 0; }

    public bool Equals(CtiCryptValue other)
    {
        // If either side is real, both compare as doubles, so the integer 2 equals the real 2.0.
        if (m_isReal || other.m_isReal)
        {
            return realValue == other.realValue;
        }
        return integerValue == other.integerValue;
    }

    public int CompareTo(CtiCryptValue other)
    {
        if (m_isReal || other.m_isReal)
        {
            return realValue.CompareTo(other.realValue);
        }
        return integerValue.CompareTo(other.integerValue);
    }

    public override bool Equals(object obj)
    {
        return obj is CtiCryptValue && Equals((CtiCryptValue)obj);
    }

    public override int GetHashCode()
    {
        // Hashing the double form puts equal integer and real values, such as 2 and 2.0, on the
        // same hash, as Equals requires.
        return realValue.GetHashCode();
    }

    public override string ToString()
    {
        return m_isReal ? ((float)realValue).ToString() : integerValue.ToString();
    }
}
