/*
 * Checks constructing objects and calling methods: overload choice, argument conversion,
 * by-reference results, base calls and member flags. Chosen picks among Pick's overloads of one
 * name with FindMatch, converts the same arguments with CoerceParameters and invokes the chosen
 * method, or returns null when nothing fits. Other tests go through host commands, or through
 * Host.Invoke with a NET_FROM_APL record whose fields hold the object, type, member list and
 * flags.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;

public unsafe class MethodTests
{
    /// <summary>
    /// Each overload returns the name of its own parameter type, so the returned string shows which
    /// one was chosen.
    /// </summary>
    public static class Pick
    {
        public static string F(object o) { return "object"; }
        public static string F(string s) { return "string"; }
        public static string F(char c) { return "char"; }
        public static string F(int i) { return "int"; }
        public static string F(object[] a) { return "object[]"; }
        public static string F(string[] a) { return "string[]"; }
        public static string W(long l) { return "long"; }
        public static string W(double d) { return "double"; }
        public static string N(byte b) { return "byte"; }
        public static string L(object o) { return "object"; }
        public static string L(string s, object o) { return "string, object"; }
        /// <summary>
        /// a is doubled in place and s is set, and both come back along with the return value.
        /// </summary>
        public static int Twice(ref int a, out string s) { a *= 2; s = "done"; return 1; }
    }

    public class BaseA { public virtual string Foo() { return "A"; } }
    public class HideBase { public void Foo() { } }
    public class HideDerived : HideBase { public new void Foo() { } }

    static string Chosen(string name, string args)
    {
        Host.Start();
        // Only the methods with the given name are offered to FindMatch.
        MethodBase[] ms = Array.FindAll(typeof(Pick).GetMethods(), m => m.Name == name);
        MethodBase mb = Module1.FindMatch(Host.sd, ms, Host.Slot(Host.Value(args)), 0, null);
        return mb == null ? null : (string)mb.Invoke(null, Module1.CoerceParameters(Host.sd, mb, Host.Slot(Host.Value(args))));
    }

    [Fact]
    public void Construct()
    {
        Host.Start();
        Host.Run("ac = load mscorlib.dll");
        Assert.Equal("REF [] #System.Text.StringBuilder:abc", Host.Show(Host.Run("new ac System.Text.StringBuilder 'abc'")));
        // No StringBuilder constructor takes a numeric vector, so new gives no result.
        Assert.True(Host.Run("new ac System.Text.StringBuilder (1 2 3)") == null);
    }

    [Fact]
    public void Call()
    {
        Host.Start();
        Host.Run("ac = load mscorlib.dll");
        Host.Run("sbm = new ac System.Text.StringBuilder 'abc'");
        Host.Run("call sbm Append 'x'");
        // Insert puts the number 5 as text at position 0, so 'abc' with 'x' appended becomes
        // '5abcx'.
        Host.Run("call sbm Insert 0 5");
        Assert.Equal("WCHAR16 [5] '5abcx'", Host.Show(Host.Run("call sbm ToString")));
        Host.Run("math = istype ac System.Math");
        // An int together with a double picks the double overload of Max, giving 4.5.
        Assert.Equal("DOUB [] 4.5", Host.Show(Host.Run("call math Max 3 4.5")));
    }

    [Fact]
    public void OverloadChoice()
    {
        // Several characters pick string, one character picks char, a vector of strings picks
        // string[], and 2.5, which has no double overload, falls to object.
        Assert.Equal("string", Chosen("F", "'abc'"));
        Assert.Equal("char", Chosen("F", "'a'"));
        Assert.Equal("int", Chosen("F", "7"));
        Assert.Equal("string[]", Chosen("F", "'ab' 'cd'"));
        Assert.Equal("object", Chosen("F", "2.5"));
        // Two arguments pick the two-parameter L.
        Assert.Equal("string, object", Chosen("L", "'ab' 7"));
    }

    [Fact]
    public void ImplicitConversionInCallAndOperator()
    {
        Host.Start();
        Host.Run("ac = load mscorlib.dll,System.Numerics.dll");
        Host.Run("bi = istype ac System.Numerics.BigInteger");
        // -5 reaches Abs as a BigInteger through its implicit conversion, and the operator takes 3
        // the same way: 12 × 3 = 36.
        Assert.Equal("REF [] #System.Numerics.BigInteger:5", Host.Show(Host.Run("call bi Abs -5")));
        Host.Run("b = new bi 12");
        Assert.Equal("REF [] #System.Numerics.BigInteger:36", Host.Show(Host.Run("op op_Multiply b 3")));
    }

    [Fact]
    public void NumericWideningAndNarrowing()
    {
        // A whole number picks long rather than double. 200 fits a byte, but 300 and 1.5 do not,
        // so no overload matches and Chosen gives null.
        Assert.Equal("long", Chosen("W", "5"));
        Assert.Equal("double", Chosen("W", "2.5"));
        Assert.Equal("byte", Chosen("N", "200"));
        Assert.Null(Chosen("N", "300"));
        Assert.Null(Chosen("N", "1.5"));
    }

    [Fact]
    public void ByReferenceArgumentsComeBack()
    {
        Host.Start();
        NET_FROM_APL call = default(NET_FROM_APL);
        call.members = Module1.SaveObject(typeof(Pick).GetMember("Twice"));
        // 21 and 0 are passed to Twice, and the result holds the return value 1, the doubled 42
        // and the out string.
        Assert.True(Host.Invoke(&call, "21 0") != null);
        Assert.Equal("PNTR [3] (BOOL [] 1) (SINT [] 42) (WCHAR16 [4] 'done')", Host.Show(call.result->p));
    }

    [Fact]
    public void BaseReferenceCallsTheBaseVersion()
    {
        var ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("BaseTest"), AssemblyBuilderAccess.Run);
        TypeBuilder tb = ab.DefineDynamicModule("BaseTest").DefineType("Derived", TypeAttributes.Public, typeof(BaseA));
        ILGenerator il = tb.DefineMethod("Foo", MethodAttributes.Public | MethodAttributes.Virtual, typeof(string), Type.EmptyTypes).GetILGenerator();
        il.Emit(OpCodes.Ldstr, "C");
        il.Emit(OpCodes.Ret);
        // $BASEFoo reaches BaseA.Foo with a non-virtual call, so it gives "A", while the virtual
        // Foo gives "C".
        il = tb.DefineMethod("$BASEFoo", MethodAttributes.Public, typeof(string), Type.EmptyTypes).GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Call, typeof(BaseA).GetMethod("Foo"));
        il.Emit(OpCodes.Ret);
        object d = Activator.CreateInstance(tb.CreateType());
        MethodBase m = typeof(BaseA).GetMethod("Foo");
        // ResolveBaseReference replaces m with a method that reaches the base version on this
        // object, so invoking it gives "A".
        Module1.ResolveBaseReference(d, typeof(BaseA), ref m);
        Assert.Equal("A", m.Invoke(d, null));

        Host.Start();
        NET_FROM_APL call = default(NET_FROM_APL);
        call.obj = Module1.SaveObject(d);
        call.type = Module1.SaveObject(typeof(BaseA));
        call.members = Module1.SaveObject(typeof(BaseA).GetMember("Foo"));
        // With no flags the call is virtual and reaches Derived's "C", while flags 1 gives the
        // base version "A".
        Assert.Equal("WCHAR16 [1] 'C'", Host.Show(Host.Invoke(&call, "")));
        call.flags = 1;
        Assert.Equal("WCHAR16 [1] 'A'", Host.Show(Host.Invoke(&call, "")));
    }

    [Fact]
    public void CheckBaseClassesDropsInheritedDuplicates()
    {
        // GetMember returns both Foo methods, the hiding one and the hidden one, and
        // CheckBaseClasses keeps only the one declared on HideDerived.
        MemberInfo[] mi = typeof(HideDerived).GetMember("Foo");
        Assert.Equal(2, mi.Length);
        MemberInfo[] kept = Module1.CheckBaseClasses(typeof(HideDerived), mi);
        Assert.Equal(typeof(HideDerived), Assert.Single(kept).DeclaringType);
    }

    [Fact]
    public void MemberFlagsPublicOnlyForPublicMethods()
    {
        tagGCHANDLE* t = Module1.SaveObject(typeof(object));
        fixed (char* cp = "MemberwiseClone")
            Assert.Equal(0u, Module1._GetMemberFlags(t, cp, 15));
        fixed (char* cp = "ToString")
            Assert.Equal(32769u, Module1._GetMemberFlags(t, cp, 8));
    }

    [Fact]
    public void NoOverloadFitsIsAnError()
    {
        Host.Start();
        Host.Run("ac = load mscorlib.dll");
        Host.Run("math = istype ac System.Math");
        Host.output.Clear();
        // Max has no overload for a vector and a scalar, so the call fails and the message names
        // Max.
        Assert.True(Host.Run("call math Max (1 2) 3") == null);
        Assert.Contains("MissingMethodException: No overload of Max takes these arguments", Host.output.ToString());
    }
}
