/*
 * Replaces the Bignum routines of the double-conversion library, which no package here serves:
 * the big-number type and the calls that Module1.5.cs makes under short names.
 */
using System;
using double_conversion;

namespace double_conversion
{
    public struct Bignum { }
    public struct DiyFp { public ulong f; public int e; }
    public struct Double { public long bits; }
    public struct Single { public int bits; }
    public unsafe struct le { public uint* start; public int length; }
    public unsafe struct ld { public byte* start; public int length; }
    public unsafe struct lf { public byte* start; public int length; }
    public enum BignumDtoaMode { SHORTEST, SHORTEST_SINGLE, FIXED, PRECISION }
    public class DoubleToStringConverter
    {
        public enum DtoaMode { SHORTEST, SHORTEST_SINGLE, FIXED, PRECISION }
    }
}

internal partial class Module1
{
    internal unsafe static int bix(Bignum* a, Bignum* b) { throw new NotImplementedException(); }
    internal unsafe static int biy(Bignum* a, Bignum* b, Bignum* c) { throw new NotImplementedException(); }
    internal unsafe static void bid(Bignum* a, uint value) { throw new NotImplementedException(); }
    internal unsafe static void bie(Bignum* a, ulong value) { throw new NotImplementedException(); }
    internal unsafe static void bif(Bignum* a, Bignum* other) { throw new NotImplementedException(); }
    internal unsafe static void bjb(Bignum* a) { throw new NotImplementedException(); }
    internal unsafe static void bin(Bignum* a, int shift) { throw new NotImplementedException(); }
    internal unsafe static void bio(Bignum* a, uint factor) { throw new NotImplementedException(); }
    internal unsafe static void bip(Bignum* a, ulong factor) { throw new NotImplementedException(); }
    internal unsafe static void bir(Bignum* a) { throw new NotImplementedException(); }
}
