/*
 * Replaces the decimal128 (BID) routines the bridge calls, on 128-bit values passed by value.
 * A value is sign (bit 127), biased exponent (14 bits, bias 6176) and a coefficient below 2^113
 * (the low 113 bits); Dec128 carries one for the bridge's number routines.
 */
using System;
using System.Globalization;
using System.Numerics;
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal static unaligned_BID_UINT128 BidEncode(bool negative, BigInteger coefficient, int exponent)
	{
		while (coefficient >= BigInteger.One << 113)
		{
			coefficient = BigInteger.Divide(coefficient + 5, 10);
			exponent++;
		}
		unaligned_BID_UINT128 v;
		v.lo = (ulong)(coefficient & ulong.MaxValue);
		v.hi = (ulong)(coefficient >> 64) | (ulong)(exponent + 6176) << 49 | (negative ? 1UL << 63 : 0);
		return v;
	}

	internal static void BidDecode(unaligned_BID_UINT128 v, out bool negative, out BigInteger coefficient, out int exponent)
	{
		negative = (v.hi >> 63) != 0;
		exponent = (int)((v.hi >> 49) & 0x3FFF) - 6176;
		coefficient = ((BigInteger)(v.hi & ((1UL << 49) - 1)) << 64) | v.lo;
	}

	internal static partial unaligned_BID_UINT128 unaligned_decf_from_int32(int p0)
	{
		return BidEncode(p0 < 0, BigInteger.Abs(p0), 0);
	}

	internal static partial long unaligned_decf_to_int64(unaligned_BID_UINT128 p0)
	{
		BidDecode(p0, out bool neg, out BigInteger c, out int e);
		c = e >= 0 ? c * BigInteger.Pow(10, e) : c / BigInteger.Pow(10, -e);
		if (neg)
			c = -c;
		return c > long.MaxValue || c < long.MinValue ? long.MinValue : (long)c;
	}

	internal static partial double unaligned_decf_to_double(unaligned_BID_UINT128 p0)
	{
		BidDecode(p0, out bool neg, out BigInteger c, out int e);
		double d = double.Parse(c + "E" + e, CultureInfo.InvariantCulture);
		return neg ? -d : d;
	}

	internal static partial unaligned_BID_UINT128 unaligned_decf_from_int64(long p0)
	{
		return BidEncode(p0 < 0, BigInteger.Abs(p0), 0);
	}
}

/// <summary>An IEEE 754 decimal128 value in binary-integer-decimal form, passed by value.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct unaligned_BID_UINT128
{
    public ulong lo;
    public ulong hi;
}

/// <summary>The aligned form of the same value.</summary>
[StructLayout(LayoutKind.Sequential, Pack = 16)]
internal struct BID_UINT128
{
    public ulong lo;
    public ulong hi;
}

/// <summary>A decimal128 value as the bridge's number routines see it.</summary>
internal struct Dec128
{
    internal unaligned_BID_UINT128 value;
    internal Dec128(int i) { value = Module1.unaligned_decf_from_int32(i); }
    internal Dec128(unaligned_BID_UINT128 v) { value = v; }

    internal Dec128(decimal m)
    {
        int[] bits = decimal.GetBits(m);
        var c = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
        value = Module1.BidEncode(bits[3] < 0, c, -((bits[3] >> 16) & 0xFF));
    }

    /// <summary>The value as a decimal, rounded to what a decimal holds.</summary>
    public decimal ToDecimal(IFormatProvider provider)
    {
        Module1.BidDecode(value, out bool neg, out BigInteger c, out int e);
        if (e > 0)
            c *= BigInteger.Pow(10, e);
        for (; e < -28 || (e < 0 && c >= BigInteger.One << 96); e++)
            c = BigInteger.Divide(c + 5, 10);
        if (c >= BigInteger.One << 96)
            throw new OverflowException("Value was either too large or too small for a Decimal.");
        return new decimal((int)(uint)(c & uint.MaxValue), (int)(uint)((c >> 32) & uint.MaxValue), (int)(uint)(c >> 64), neg, (byte)Math.Max(0, -e));
    }
}
