/*
 * Checks delegates built from defined functions by the delegate command. Make loads mscorlib into
 * dac, builds the delegate, and unwraps the saved object from the handle in the result's data. The
 * tests can then call it like any .NET delegate and see arguments, results and failures converted.
 */
using System;
using Xunit;

public unsafe class DelegateTests
{
    private static T Make<T>(string type, string fn)
    {
        Host.Start();
        Host.Run("dac = load mscorlib.dll");
        return (T)Module1.GetSavedObject(*(tagGCHANDLE**)Pocket.Data(Host.Run("delegate dac " + type + " " + fn)));
    }

    [Fact]
    public void DelegateCallsBackTheFunction()
    {
        Make<Comparison<string>>("System.Comparison`1[System.String]", "cmplen");
        Host.Run("dcmp = delegate dac System.Comparison`1[System.String] cmplen");
        Assert.Equal("PNTR [3] (WCHAR16 [1] 'a') (WCHAR16 [2] 'bb') (WCHAR16 [3] 'ccc')", Host.Show(Host.Run("sort dcmp 'ccc' 'a' 'bb'")));
        Host.Run("dcmp2 = delegate dac System.Comparison`1[System.String] cmplen");
        // Two delegates built from the same function report the same target.
        Assert.Equal(Host.Show(Host.Run("target dcmp")), Host.Show(Host.Run("target dcmp2")));
        Host.output.Clear();
        // A quoted name is character data, not a defined function, so construction prints a
        // message and gives no result.
        Assert.True(Host.Run("delegate dac System.Comparison`1[System.String] 'cmplen'") == null);
        Assert.Contains("Delegate constructor requires []OR of a defined function", Host.output.ToString());
    }

    [Fact]
    public void ArgumentsAndResultsConverted()
    {
        Assert.Equal(42L, Make<Func<int, long>>("System.Func`2[System.Int32,System.Int64]", "double")(21));
        Assert.Equal(2.5, Make<Func<double, double>>("System.Func`2[System.Double,System.Double]", "double")(1.25));
        Assert.Equal(6.5f, Make<Func<byte, double, float>>("System.Func`3[System.Byte,System.Double,System.Single]", "plus")(1, 5.5));
    }

    [Fact]
    public void FailureSurfacesAsException()
    {
        // A failing function reaches the .NET caller as an exception carrying the error text.
        var e = Assert.Throws<DyalogException>(() => Make<Func<int, int>>("System.Func`2[System.Int32,System.Int32]", "fail")(1));
        Assert.Equal("DOMAIN ERROR: fail", e.Message);
    }
}
