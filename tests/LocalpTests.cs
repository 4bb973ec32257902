/*
 * Checks Localp and ByRef, which let .NET methods read and change interpreter arrays passed to
 * them. LocalpSample holds methods that the host calls with call. Over builds a Localp or ByRef
 * directly by coercing an interpreter value held in a slot. Each index in a path selects an
 * element one level deeper in a nested array. Writes that need a wider type or a new shape put a
 * new array in place, and Host.Show displays the result.
 */
using System;
using System.Linq;
using Telsalin;
using Xunit;

/// <summary>Methods that take interpreter arrays by reference, for the stand-in run and the tests.</summary>
public static class LocalpSample
{
    /// <summary>The shape, then item 0's element 1, item 1 and item 2 read as int, double and text.</summary>
    public static string Read(Localp a)
    {
        // For (1 2 3) 2.5 'abc' this reads shape 3, then 2 at path 0 1, then 2.5 and abc, giving
        // "3 2 2.5 abc".
        return string.Join(",", a.shape()) + " " + a.pocktoint32(new[] { 0, 1 }) + " " + a.pocktodouble(1) + " " + a.pocktostring(2);
    }

    /// <summary>Writes elements of item 0, makes item 1 a 2 by 2 matrix and lengthens item 2 to 5.</summary>
    public static void Write(Localp a)
    {
        // Writing 0.5 into item 0 turns its integers into doubles, giving DOUB -7 2 0.5. mkarray
        // gives item 1 a zero 2 by 2 LONG matrix, and resizevector pads the text with blanks to 5.
        a.int32topock(-7, new[] { 0, 0 });
        a.doubletopock(0.5, new[] { 0, 2 });
        a.mkarray(ELTYPES.APLLONG, new[] { 2, 2 }, 1);
        a.int32topock(100000, new[] { 1, 3 });
        a.resizevector(5, 2);
    }

    /// <summary>Widens element 0 and lengthens the vector: both put a new array in the argument's slot.</summary>
    public static void Grow(Localp a) { a.int32topock(100000, 0); a.resizevector(5); }
    public static void Set(ByRef r) { r.Value = "set by .NET"; }
    /// <summary>
    /// Error cases: a negative dimension, and index 9 past the end of item 0.
    /// </summary>
    public static void BadShape(Localp a) { a.mkarray(ELTYPES.APLBOOL, new[] { 2, -1 }); }
    public static int BadPath(Localp a) { return a.pocktoint32(new[] { 0, 9 }); }
}

public unsafe class LocalpTests
{
    static object Over(Type t, string value)
    {
        LOCALP* lp = Host.Slot(Host.Value(value));
        Module1.CoerceByReference(Host.sd, t, lp, -1, out object o);
        return o;
    }

    /// <summary>
    /// Returns the message of whatever exception the action throws.
    /// </summary>
    static string Message(Action a) => Assert.ThrowsAny<Exception>(a).Message;

    [Fact]
    public void MethodsTakeLocalpAndByRef()
    {
        Host.Start();
        Host.Run("la = load " + typeof(LocalpSample).Assembly.Location.Replace('/', '\\'));
        Host.Run("ls = istype la LocalpSample");
        Host.Run("lx = (1 2 3) 2.5 'abc'");
        Assert.Equal("WCHAR16 [11] '3 2 2.5 abc'", Host.Show(Host.Run("call ls Read lx")));
        Host.Run("call ls Write lx");
        Assert.Equal("PNTR [3] (DOUB [3] -7 2 0.5) (LONG [2 2] 0 0 0 100000) (WCHAR16 [5] 'abc  ')", Host.Show(Host.Value("lx")));
        Host.Run("lv = 9 8 7");
        Host.Run("call ls Grow lv");
        Assert.Equal("LONG [5] 100000 8 7 0 0", Host.Show(Host.Value("lv")));
        // Set replaces the value of a ByRef argument, and the new text comes back as the result of
        // call.
        Assert.Equal("WCHAR16 [11] 'set by .NET'", Host.Show(Host.Run("call ls Set 5")));
    }

    [Fact]
    public void PathsIntoNestedArrays()
    {
        var a = (Localp)Over(typeof(Localp), "(1 2 3) (2 2 rho 'abcd') ((4 5) 6)");
        Assert.Equal(new[] { 3 }, a.shape());
        Assert.Equal(new[] { 2, 2 }, a.shape(1));
        // Path 2 0 picks (4 5) inside ((4 5) 6), and path 2 0 1 picks 5.
        Assert.Equal(new[] { 2 }, a.shape(new[] { 2, 0 }));
        Assert.Equal(5, a.pocktoint32(new[] { 2, 0, 1 }));
        Assert.Equal("abcd", a.pocktostring(1));
        // bound gives the element count, so a 2 by 2 item gives 4.
        Assert.Equal(4, a.bound(1));
        // An index past the end at any depth, or a path that goes on into a simple scalar, fails
        // with the same message.
        foreach (int[] bad in new[] { new[] { 3 }, new[] { 0, 3 }, new[] { 0, 1, 0 } })
            Assert.Equal("Invalid access to nested array", Message(() => a.pocktoint32(bad)));
        // A path that ends on a simple element gives an empty shape, and that element reads as the
        // text "2".
        Assert.Empty(a.shape(new[] { 0, 1 }));
        Assert.Equal("2", a.pocktostring(new[] { 0, 1 }));
        Assert.Equal("Invalid access to nested array", Message(() => a.resizevector(2, new[] { 0, 1 })));
        // The array is shown before and after the three failed shape changes to prove they leave
        // it as it was.
        string before = Host.Show((Pocket*)a.p);
        Assert.Equal("Invalid shape for APL array", Message(() => a.resizearray(new[] { -1 }, new[] { 0 })));
        Assert.Equal("Invalid shape for APL array", Message(() => a.resizevector(-3, 0)));
        Assert.Equal("Invalid shape for APL array", Message(() => a.mkarray(ELTYPES.APLLONG, -2, 1)));
        Assert.Equal(before, Host.Show((Pocket*)a.p));
    }

    [Fact]
    public void ElementKindsAsIntAndDouble()
    {
        var a = (Localp)Over(typeof(Localp), "1 -100 3000 100000 4 2.5 'c' 1e10");
        // After 4.0 is written at position 4, that element still reads as the int 4. 2.5 and 'c'
        // cannot be read as int, 'c' cannot be read as double, and both 1e10 as int and -100 as
        // byte overflow.
        a.doubletopock(4.0, 4);
        Assert.Equal(new[] { 1, -100, 3000, 100000, 4 }, new[] { 0, 1, 2, 3, 4 }.Select(i => a.pocktoint32(i)));
        Assert.Equal(2.5, a.pocktodouble(5));
        Assert.Equal(100000.0, a.pocktodouble(3));
        Assert.Throws<InvalidCastException>(() => a.pocktoint32(5));
        Assert.Throws<InvalidCastException>(() => a.pocktoint32(6));
        Assert.Throws<InvalidCastException>(() => a.pocktodouble(6));
        Assert.Throws<OverflowException>(() => a.pocktoint32(7));
        Assert.Throws<OverflowException>(() => a.pocktobyte(1));
    }

    [Fact]
    public void WritesWidenOrNest()
    {
        var a = (Localp)Over(typeof(Localp), "(1 2 3) 'ab' 0");
        // 1000 widens item 0 to INTG. Writing a string at 1 0 turns 'ab' into a nested vector of
        // 'xyz' and 'b'. An object array becomes a DOUB vector.
        a.int32topock(1000, new[] { 0, 1 });
        a.stringtopock("xyz", new[] { 1, 0 });
        a.objtopock(new[] { 1.5, 2 }, 2);
        Assert.Equal("PNTR [3] (INTG [3] 1 1000 3) (PNTR [2] (WCHAR16 [3] 'xyz') (WCHAR16 [] 'b')) (DOUB [2] 1.5 2)", Host.Show((Pocket*)a.p));
        // resizematrix reshapes item 0 to 2 by 2 and pads with 0. mkarray makes item 2 a LONG
        // vector of 2, and after 5 is set, squeeze narrows that vector to SINT 0 5.
        a.resizematrix(2, 2, 0);
        a.mkarray(ELTYPES.APLLONG, 2, 2);
        a.int32topock(5, new[] { 2, 1 });
        a.squeeze(2);
        // prototype fills `to` with a 2 by 2 array of zeros, matching the shape of item 0, and
        // returns true.
        var to = new Localp(a);
        Assert.True(a.prototype(to));
        Assert.Equal("PNTR [3] (INTG [2 2] 1 1000 3 0) (PNTR [2] (WCHAR16 [3] 'xyz') (WCHAR16 [] 'b')) (SINT [2] 0 5)", Host.Show((Pocket*)a.p));
        Assert.Equal("BOOL [2 2] 0 0 0 0", Host.Show((Pocket*)to.p));
    }

    [Fact]
    public void ByRefCopiesIntoTheOriginalArray()
    {
        var original = new[] { 1, 2, 3 };
        Host.names["byrefarray"] = (IntPtr)Host.Ref(Module1.SaveObject(original));
        var r = (ByRef)Over(typeof(ByRef), "byrefarray");
        // Setting Value copies into the original array object. A longer array cannot be copied in
        // and throws ByRefException.
        r.Value = new[] { 7, 8, 9 };
        Assert.Equal(new[] { 7, 8, 9 }, original);
        Assert.Throws<ByRefException>(() => r.Value = new[] { 1, 2, 3, 4 });
    }
}
