/*
 * Replaces the Bignum routines of the double-conversion library, which no package here serves:
 * the big-number type and the calls that NumbersCompletionAndFiles.cs makes.
 * A Bignum is a non-negative integer of up to 4096 bits held in place: d holds 32-bit digits,
 * least significant first, and used counts those in use (0 for zero, no leading zero digit).
 * Digits at or above used are not read. Growing past the capacity throws OverflowException.
 */
using System;
using double_conversion;

namespace double_conversion
{
    /// <summary>
    /// Digits here are 32 bits wide and the value has no exponent of its own. The double-conversion
    /// library's Bignum instead stores 28-bit bigits plus a bigit exponent, and its shifts change
    /// that exponent rather than moving whole digits.
    /// </summary>
    public unsafe struct Bignum
    {
        public const int Capacity = 128;
        public fixed uint d[Capacity];
        public int used;
    }
    public struct DiyFp { public ulong f; public int e; }
    public struct Double { public long bits; }
    public struct Single { public int bits; }
    public unsafe struct UIntVector { public uint* start; public int length; }
    public unsafe struct ByteVector { public byte* start; public int length; }
    public unsafe struct CharVector { public byte* start; public int length; }
    public enum BignumDtoaMode { SHORTEST, SHORTEST_SINGLE, FIXED, PRECISION }
    public class DoubleToStringConverter
    {
        public enum DtoaMode { SHORTEST, SHORTEST_SINGLE, FIXED, PRECISION }
    }
}

internal partial class Module1
{
    /// <summary>Sign of a - b.</summary>
    internal unsafe static int BignumCompare(Bignum* a, Bignum* b)
    {
        if (a->used != b->used)
            return a->used < b->used ? -1 : 1;
        for (int i = a->used - 1; i >= 0; i--)
            if (a->d[i] != b->d[i])
                return a->d[i] < b->d[i] ? -1 : 1;
        return 0;
    }

    /// <summary>Sign of a + b - c.</summary>
    internal unsafe static int BignumPlusCompare(Bignum* a, Bignum* b, Bignum* c)
    {
        Bignum sum;
        BignumAssignBignum(&sum, a);
        BignumAdd(&sum, b);
        return BignumCompare(&sum, c);
    }

    internal unsafe static void BignumAssignUInt32(Bignum* a, uint value)
    {
        a->d[0] = value;
        a->used = value != 0 ? 1 : 0;
    }

    internal unsafe static void BignumAssignUInt64(Bignum* a, ulong value)
    {
        a->d[0] = (uint)value;
        a->d[1] = (uint)(value >> 32);
        a->used = value >> 32 != 0 ? 2 : value != 0 ? 1 : 0;
    }

    internal unsafe static void BignumAssignBignum(Bignum* a, Bignum* other)
    {
        for (int i = 0; i < other->used; i++)
            a->d[i] = other->d[i];
        a->used = other->used;
    }

    internal unsafe static void BignumZero(Bignum* a)
    {
        a->used = 0;
    }

    /// <summary>Multiplies a by 2^shift.</summary>
    internal unsafe static void BignumShiftLeft(Bignum* a, int shift)
    {
        int n = a->used, words = shift >> 5, bits = shift & 31;
        if (n == 0)
            return;
        BignumRoom(n + words + 1);
        a->d[n + words] = 0;
        for (int i = n - 1; i >= 0; i--)
        {
            ulong v = (ulong)a->d[i] << bits;
            a->d[i + words + 1] |= (uint)(v >> 32);
            a->d[i + words] = (uint)v;
        }
        for (int i = 0; i < words; i++)
            a->d[i] = 0;
        a->used = a->d[n + words] != 0 ? n + words + 1 : n + words;
    }

    internal unsafe static void BignumMultiplyByUInt32(Bignum* a, uint factor)
    {
        ulong carry = 0;
        for (int i = 0; i < a->used; i++)
        {
            carry += (ulong)a->d[i] * factor;
            a->d[i] = (uint)carry;
            carry >>= 32;
        }
        if (factor == 0)
            a->used = 0;
        else if (carry != 0)
        {
            BignumRoom(a->used + 1);
            a->d[a->used++] = (uint)carry;
        }
    }

    internal unsafe static void BignumMultiplyByUInt64(Bignum* a, ulong factor)
    {
        Bignum high;
        BignumAssignBignum(&high, a);
        BignumMultiplyByUInt32(&high, (uint)(factor >> 32));
        BignumShiftLeft(&high, 32);
        BignumMultiplyByUInt32(a, (uint)factor);
        BignumAdd(a, &high);
    }

    internal unsafe static void BignumSquare(Bignum* a)
    {
        int n = a->used;
        BignumRoom(2 * n);
        Bignum square;
        for (int i = 0; i < 2 * n; i++)
            square.d[i] = 0;
        for (int i = 0; i < n; i++)
        {
            ulong carry = 0;
            for (int j = 0; j < n; j++)
            {
                carry += (ulong)a->d[i] * a->d[j] + square.d[i + j];
                square.d[i + j] = (uint)carry;
                carry >>= 32;
            }
            square.d[i + n] = (uint)carry;
        }
        square.used = n > 0 && square.d[2 * n - 1] == 0 ? 2 * n - 1 : 2 * n;
        BignumAssignBignum(a, &square);
    }

    private unsafe static void BignumAdd(Bignum* a, Bignum* b)
    {
        int n = Math.Max(a->used, b->used);
        ulong carry = 0;
        for (int i = 0; i < n; i++)
        {
            carry += (i < a->used ? a->d[i] : 0uL) + (i < b->used ? b->d[i] : 0uL);
            a->d[i] = (uint)carry;
            carry >>= 32;
        }
        if (carry != 0)
        {
            BignumRoom(n + 1);
            a->d[n++] = 1;
        }
        a->used = n;
    }

    private static void BignumRoom(int digits)
    {
        if (digits > Bignum.Capacity)
            throw new OverflowException();
    }
}
