/*
 * Checks conversion between .NET values and Pocket arrays in both directions. Back passes a value
 * through ObjectToPock and then PockToType, with an optional target type. Each test asserts a
 * round trip, an element kind, or the exception thrown on the way back.
 */
using System;
using Xunit;

public enum SampleColour { Red, Green, Blue }

/// <summary>Fields of every kind the stand-in run reads and writes.</summary>
public class FieldSample
{
    public static FieldSample Instance = new FieldSample();
    public static bool Flag = true;
    public static byte B = 200;
    public static sbyte SB = -100;
    public static short S = -30000;
    public static ushort US = 60000;
    public static int I = 123456;
    public static uint UI = 4000000000;
    /// <summary>
    /// -(2^53 + 1) has no exact double representation.
    /// </summary>
    public static long L = -9007199254740993;
    public static ulong UL = ulong.MaxValue;
    public float F = 1.5f;
    public double D = Math.PI;
    public decimal M = 1234567890.123456789m;
    public char C = 'x';
    public string Text = "hello";
    public DateTime When = new DateTime(2024, 2, 29);
    public SampleColour Colour = SampleColour.Green;
    public int[] Ints = { 1, 2, 300 };
    public double[,] Grid = { { 1, 2.5, 3 }, { 4, 5, 6 } };
    public object[] Mixed = { 1, "abc", 2.5, new[] { 'x', 'y' }, null };
    public object Other = new System.Text.StringBuilder("sb");
}

public unsafe class ConversionTests
{
    static object Back(object v, Type t = null) => Module1.PockToType(null, Module1.ObjectToPock(null, v), -1, t);

    [Fact]
    public void FieldReadAndWritten()
    {
        Host.Start();
        Host.Run("fac = load " + typeof(FieldSample).Assembly.Location.Replace('/', '\\'));
        Host.Run("ft = istype fac FieldSample");
        Host.Run("setfield ft SB -5");
        Assert.Equal("SINT [] -5", Host.Show(Host.Run("getfield ft SB")));
        Host.Run("setfield ft SB 300");
        // 300 does not fit an sbyte (-128 to 127), so the failed write leaves the earlier -5 in
        // place.
        Assert.Equal(-5, FieldSample.SB);
    }

    [Fact]
    public void EachKindBothWays()
    {
        object[] values = { true, (byte)200, (sbyte)-100, (short)-300, (ushort)60000, int.MinValue, uint.MaxValue, long.MinValue,
            ulong.MaxValue, 1.5f, Math.PI, 12.345m, 'x', "text", SampleColour.Blue, DateTime.MinValue };
        string kinds = "";
        foreach (object v in values)
        {
            kinds += Module1.ObjectToPock(null, v)->eltype.ToString().Substring(3) + " ";
            Assert.Equal(v, Back(v, v.GetType()));
        }
        // The kind follows the value, not its .NET type. 200 and -300 give INTG while -100 gives
        // SINT; 60000 and int.MinValue give LONG, uint.MaxValue gives DOUB, and the 64-bit
        // extremes give DECF. Enums and dates stay references.
        Assert.Equal("BOOL INTG SINT INTG LONG LONG DOUB DECF DECF DOUB DOUB DECF WCHAR16 WCHAR16 REF REF ", kinds);
        // An integer converts to an enum by its value, so 1 gives Green.
        Assert.Equal(SampleColour.Green, Back(1, typeof(SampleColour)));
        Assert.Equal(3.0, Back(3, typeof(double)));
    }

    [Fact]
    public void RankShapeAndNesting()
    {
        var grid = new double[,] { { 1, 2.5, 3 }, { 4, 5, 6 } };
        Pocket* p = Module1.ObjectToPock(null, grid);
        Assert.Equal(new long[] { 2, 3 }, Pocket.Shape(p));
        Assert.Equal(grid, Module1.PockToType(null, p, -1, null));
        var nested = new object[,] { { 1, "ab" }, { new[] { 1, 2 }, null } };
        // Each element of the mixed matrix keeps its own kind; a lone 1 shows as BOOL, as the
        // kinds above would suggest.
        Assert.Equal("PNTR [2 2] (BOOL [] 1) (WCHAR16 [2] 'ab') (SINT [2] 1 2) (REF [] #null)", Host.Show(Module1.ObjectToPock(null, nested)));
        Assert.Equal(nested, Back(nested));
        // A rank-2 array cannot be read into a rank-1 target.
        Assert.Throws<RankException>(() => Back(grid, typeof(double[])));
    }

    [Fact]
    public void StringsAndCharacters()
    {
        Assert.Equal("abc", Back("abc"));
        Assert.Equal('a', Back('a'));
        Assert.Equal("a", Back('a', typeof(string)));
        Assert.Equal(new[] { 'a', 'b' }, Back("ab", typeof(char[])));
        Assert.Equal(new[,] { { 'a', 'b' } }, Back(new[,] { { 'a', 'b' } }));
        Assert.Equal("", Back("", typeof(string)));
        Assert.Throws<InvalidCastException>(() => Back("ab", typeof(char)));
        Assert.Throws<InvalidCastException>(() => Back('1', typeof(int)));
    }

    [Fact]
    public void OutOfRangeNumbers()
    {
        Assert.Throws<OverflowException>(() => Back(300, typeof(byte)));
        Assert.Throws<OverflowException>(() => Back(-1, typeof(uint)));
        Assert.Throws<OverflowException>(() => Back(1e10, typeof(int)));
        // 2.5 has a fraction, so it fails as an invalid cast rather than as an overflow like 1e10.
        Assert.Throws<InvalidCastException>(() => Back(2.5, typeof(int)));
        Assert.Throws<InvalidCastException>(() => Back(2, typeof(bool)));
        // 2^53 + 1 has no exact double, so getting it back unchanged shows the long was never
        // rounded through double.
        Assert.Equal(9007199254740993L, Back(9007199254740993L, typeof(long)));
        Assert.Equal("SINT [2] 1 -7", Host.Show(Module1.ObjectToPock(null, new long[] { 1, -7 })));
        Assert.Equal("DECF [2] 1 1152921504606846976", Host.Show(Module1.ObjectToPock(null, new ulong[] { 1, 1UL << 60 })));
    }

    [Fact]
    public void SetValueOdometerPassesTheEnd()
    {
        var a = new bool[2, 3];
        long[] elem = { 0, 0 };
        for (int i = 0; i < 6; i++)
            Module1._SetValue(a, i % 2, elem, new long[] { 2, 3 }, 1, 3);
        Assert.Equal(new[,] { { false, true, false }, { true, false, true } }, a);
        Assert.Equal(new long[] { 0, 0 }, elem);
    }
}
