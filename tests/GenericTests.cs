/*
 * Checks generic types, enumerators, operators, enum arithmetic and grading, all driven by host
 * commands on objects saved from .NET. Obj saves an object, turns its handle into a reference and
 * binds it to a name in Host.names, so later command lines can refer to it by that name. Run
 * executes one line and shows its result as text, while tests that expect failure call Host.Run
 * directly and check for null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public unsafe class GenericTests
{
    /// <summary>Keeps the object under the name, as a reference the stand-in can use.</summary>
    static void Obj(string name, object o)
    {
        Host.Start();
        // The handle from SaveObject is wrapped as a reference value before it is stored under the
        // name.
        Host.names[name] = (IntPtr)Host.Ref(Module1.SaveObject(o));
    }

    static string Run(string line)
    {
        return Host.Show(Host.Run(line));
    }

    [Fact]
    public void EnumerateOneAtATimeThenTheRest()
    {
        Obj("gList", new List<int> { 1, 2, 3 });
        Host.Run("gEn = enumerator gList");
        // next moves one step and returns 1. all then returns only the two remaining items, and a
        // further next gives no result. A Version cannot be enumerated, so enumerator gives
        // nothing for it.
        Assert.Equal("BOOL [] 1", Run("next gEn"));
        Assert.Equal("PNTR [2] (SINT [] 2) (SINT [] 3)", Run("all gEn"));
        Assert.True(Host.Run("next gEn") == null);
        Obj("gVer", new Version(1, 2));
        Assert.True(Host.Run("enumerator gVer") == null);
    }

    [Fact]
    public void CloseGenericTypesAndMethods()
    {
        Obj("gListT", typeof(List<>));
        Obj("gStr", typeof(string));
        Obj("gInt", typeof(int));
        Obj("gRepeat", typeof(Enumerable).GetMember("Repeat")); // a MemberInfo[], as _IsMember saves
        Assert.Equal("REF [] #System.RuntimeType:" + typeof(List<string>), Run("construct gListT gStr"));
        // close returns a handle to an array of closed methods. Repeat closed over int and called
        // with 7 and 2 yields two sevens.
        var closed = (System.Reflection.MethodBase[])Module1.GetSavedObject(*(tagGCHANDLE**)Pocket.Data(Host.Run("close gRepeat gInt")));
        Assert.Equal(new[] { 7, 7 }, (IEnumerable<int>)closed[0].Invoke(null, new object[] { 7, 2 }));
        // Two type arguments fit neither: no type (the error reported), and no method closed
        Host.output.Clear();
        Assert.True(Host.Run("construct gListT (gStr gStr)") == null);
        Assert.Contains("ArgumentException", Host.output.ToString());
        Assert.True(Host.Run("close gRepeat (gInt gInt)") == null);
    }

    [Fact]
    public void OperatorsAndEnums()
    {
        Obj("gDate", new DateTime(2024, 3, 1));
        Obj("gSpan", TimeSpan.FromDays(1));
        Obj("gV1", new Version(1, 2));
        Obj("gV2", new Version(1, 10));
        // op calls the named operator on the two objects, so subtracting a one-day span gives the
        // date one day earlier.
        Assert.Equal("REF [] #System.DateTime:" + new DateTime(2024, 2, 29), Run("op op_Subtraction gDate gSpan"));
        Assert.Equal("BOOL [] 1", Run("boolop op_LessThan gV1 gV2"));
        Obj("gPtr", new IntPtr(5));
        // A plain number is accepted as the second operand of IntPtr addition: 5 + 3 = 8.
        Assert.Equal("REF [] #System.IntPtr:8", Run("op op_Addition gPtr 3"));
        Host.output.Clear();
        // DateTime has no addition operator for two dates, so the command fails and the output
        // starts with error 11.
        Assert.True(Host.Run("op op_Addition gDate gDate") == null);
        Assert.StartsWith("error 11", Host.output.ToString());
        Obj("gRead", FileAccess.Read);
        Obj("gWrite", FileAccess.Write);
        Obj("gMode", FileMode.Open);
        // Read combined with Write gives ReadWrite, but values of two different enum types give no
        // result.
        Assert.Equal("REF [] #System.IO.FileAccess:ReadWrite", Run("addenum gRead gWrite"));
        Assert.True(Host.Run("addenum gRead gMode") == null);
    }

    [Fact]
    public void GradeKeepsTiesInOrder()
    {
        Obj("gA", new Version(2, 0));
        Obj("gB", new Version(1, 5));
        Obj("gC", new Version(2, 0));
        Obj("gD", new Version(1, 0));
        // grade returns indices in ascending order: 1.0 (index 3), then 1.5 (index 1), then the
        // two equal 2.0 values in their original order, 0 and 2.
        Assert.Equal("SINT [4] 3 1 0 2", Run("grade gA gB gC gD"));
    }
}
