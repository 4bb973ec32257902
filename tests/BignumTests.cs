/*
 * Checks the big-number routines and the double and float bit readers against
 * System.Numerics.BigInteger and values worked by hand. V asserts that there is no leading zero
 * digit before it rebuilds the value, so every comparison also checks that results stay
 * normalized. The scaled-start test calls the digit setup in the order it needs: read the
 * significand and exponent, estimate the power of ten, build the start values, then fix up the
 * estimate.
 */
using System;
using System.Numerics;
using Xunit;
using double_conversion;
using Double = double_conversion.Double;
using Single = double_conversion.Single;

public unsafe class BignumTests
{
    static BigInteger V(Bignum* b)
    {
        Assert.True(b->used == 0 || b->d[b->used - 1] != 0);
        BigInteger r = 0;
        for (int i = b->used - 1; i >= 0; i--)
            r = (r << 32) + b->d[i];
        return r;
    }

    [Fact]
    public void AssignPower()
    {
        Bignum a;
        foreach (var c in new[] { (10, 20), (5, 27), (3, 41), (10, 340), (7, 0), (2, 100) })
        {
            Module1.BignumAssignPower(&a, (ushort)c.Item1, c.Item2);
            Assert.Equal(BigInteger.Pow(c.Item1, c.Item2), V(&a));
        }
    }

    [Theory]
    [InlineData(0.1, "1000000000000000055511")]
    [InlineData(123.456, "1234560000000000030695")]
    [InlineData(1.0, "1000000000000000000000")]
    [InlineData(5e-324, "4940656458412465441765")]
    [InlineData(1.7976931348623157e308, "1797693134862315708145")]
    public void ScaledStartValuesGiveDigits(double v, string digits)
    {
        Double* d = (Double*)&v;
        ulong f = Module1.DoubleSignificand(d);
        int e = Module1.DoubleExponent(d);
        bool closer = Module1.DoubleLowerBoundaryIsCloser(d);
        int est = Module1.EstimatePower(Module1.NormalizedExponent(f, e)), point;
        Bignum num, den, minus, plus;
        Module1.InitialScaledStartValues(f, e, closer, est, true, &num, &den, &minus, &plus);
        Module1.FixupMultiply10(est, (f & 1) == 0, &point, &num, &den, &minus, &plus);
        Assert.Equal((int)Math.Floor(Math.Log10(v)) + 1, point);
        // num / den = v / 10^(point-1); delta_plus / den = (ulp / 2) / 10^(point-1), delta_minus the
        // same or, below a power of two, half that
        BigInteger p10 = BigInteger.Pow(10, Math.Abs(point - 1)), two = BigInteger.Pow(2, Math.Abs(e));
        // The identity num/den = f·2^e / 10^(point-1) is checked without division. Each factor
        // goes to whichever side keeps it an integer: 10^(point-1) joins den when point is 0 or
        // less, and 2^|e| goes opposite its sign.
        BigInteger left = point > 0 ? V(&den) : V(&den) * p10, right = point > 0 ? p10 : 1;
        if (e >= 0) left *= two; else right *= two;
        Assert.Equal(left * f, right * V(&num));
        Assert.Equal(left, right * V(&minus) * (closer ? 4 : 2));
        Assert.Equal(left, right * V(&plus) * 2);
        string got = "";
        BigInteger n = V(&num), q = V(&den);
        // Long division yields one decimal digit per step. For 0.1, whose exact value is
        // 0.1000000000000000055511151..., point is 0, num/den is 1.000...055511..., and the first
        // 22 digits match.
        for (int i = 0; i < digits.Length; i++, n = n % q * 10)
            got += (char)('0' + (int)(n / q));
        Assert.Equal(digits, got);
    }

    [Fact]
    public void FixupWhenEstimateIsLow()
    {
        Bignum num, den, minus, plus;
        int point;
        // 9.5 with its upper boundary at exactly 10: an even significand counts as reaching it
        Module1.BignumAssignUInt32(&num, 95); Module1.BignumAssignUInt32(&den, 100); Module1.BignumAssignUInt32(&minus, 4); Module1.BignumAssignUInt32(&plus, 5);
        Module1.FixupMultiply10(0, true, &point, &num, &den, &minus, &plus);
        Assert.Equal(1, point);
        Assert.Equal(95, (int)V(&num));
        // With the flag false, only a sum strictly above den counts, and 95 + 5 = 100 does not. So
        // point keeps the estimate 0, and num, minus and plus are each multiplied by 10.
        Module1.FixupMultiply10(0, false, &point, &num, &den, &minus, &plus);
        Assert.Equal(0, point);
        Assert.Equal(new BigInteger[] { 950, 40, 50 }, new[] { V(&num), V(&minus), V(&plus) });
        Module1.BignumAssignUInt64(&num, ulong.MaxValue); Module1.BignumAssignBignum(&plus, &num); Module1.BignumMultiplyByUInt64(&plus, ulong.MaxValue);
        Module1.BignumSquare(&num);
        Assert.Equal(0, Module1.BignumCompare(&num, &plus));
        Assert.Equal(1, Module1.BignumPlusCompare(&num, &num, &plus));
        // 0xFFFFFFFF + 1 carries out of den's only digit, so the sum grows a second digit and
        // equals 2^32 exactly. den + den, about 2^33, is far below the square still held in num.
        Module1.BignumAssignUInt64(&den, uint.MaxValue); Module1.BignumAssignUInt32(&minus, 1); Module1.BignumAssignUInt64(&plus, 1UL << 32);
        Assert.Equal((0, -1), (Module1.BignumPlusCompare(&den, &minus, &plus), Module1.BignumPlusCompare(&den, &den, &num)));
    }

    [Fact]
    public void EstimateAndNormalize()
    {
        Assert.Equal(-1126, Module1.NormalizedExponent(1, -1074));
        Assert.Equal(5, Module1.NormalizedExponent(1UL << 52, 5));
        // Each expected power equals ceil((e + 52)·log10 2): (971 + 52)·0.30103 ≈ 307.95 gives
        // 308, and 52·0.30103 ≈ 15.65 gives 16.
        Assert.Equal(new[] { 0, 16, -323, 308 }, Array.ConvertAll(new[] { -52, 0, -1126, 971 }, Module1.EstimatePower));
    }

    [Fact]
    public void BitReaders()
    {
        // exponent, significand, lower boundary closer, denormal, special, infinite, nan, sign
        foreach (var c in new[] { (1.0, "-52 4503599627370496 TFFFF1"), (-0.1, "-56 7205759403792794 FFFFF-1"),
                                  (5e-324, "-1074 1 FTFFF1"), (double.NegativeInfinity, "972 4503599627370496 TFTTF-1"), (double.NaN, "972 6755399441055744 FFTFT-1") })
        {
            double v = c.Item1; Double* d = (Double*)&v;
            Func<bool, string> b = x => x ? "T" : "F";
            // Infinity and NaN share the all-ones exponent, 2047 - 1075 = 972. NaN's significand
            // adds the quiet bit (2^52 + 2^51), and .NET's double.NaN has its sign bit set, hence
            // -1.
            Assert.Equal(c.Item2, Module1.DoubleExponent(d) + " " + Module1.DoubleSignificand(d) + " " + b(Module1.DoubleLowerBoundaryIsCloser(d)) + b(Module1.DoubleIsDenormal(d))
                + b(Module1.DoubleIsSpecial(d)) + b(Module1.DoubleIsInfinite(d)) + b(Module1.DoubleIsNan(d)) + Module1.DoubleSign(d));
            Assert.Equal((ulong)BitConverter.DoubleToInt64Bits(v), Module1.DoubleAsUInt64(d));
        }
        foreach (var c in new[] { (1.0f, "-23 8388608 TF"), (1e-45f, "-149 1 FT"), (float.PositiveInfinity, "105 8388608 TF") })
        {
            float v = c.Item1; Single* d = (Single*)&v;
            Assert.Equal(c.Item2, Module1.SingleExponent(d) + " " + Module1.SingleSignificand(d) + " " + (Module1.SingleLowerBoundaryIsCloser(d) ? "T" : "F") + (Module1.SingleIsDenormal(d) ? "T" : "F"));
            Assert.Equal(*(uint*)&v, Module1.SingleAsUInt32(d));
        }
    }
}
