/*
 * Replaces the decimal128 (BID) routines the bridge calls, on 128-bit values passed by value.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal static partial unaligned_BID_UINT128 unaligned_decf_from_int32(int p0)
	{
		throw new NotImplementedException();
	}

	internal static partial long unaligned_decf_to_int64(unaligned_BID_UINT128 p0)
	{
		throw new NotImplementedException();
	}

	internal static partial double unaligned_decf_to_double(unaligned_BID_UINT128 p0)
	{
		throw new NotImplementedException();
	}

	internal static partial unaligned_BID_UINT128 unaligned_decf_from_int64(long p0)
	{
		throw new NotImplementedException();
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
    internal Dec128(int i) { throw new NotImplementedException(); }
    internal Dec128(unaligned_BID_UINT128 v) { value = v; }
    public decimal ToDecimal(IFormatProvider provider) { throw new NotImplementedException(); }
}
