/*
 * Tests of generated row types, which derive from TelsalinRow and have named, typed properties.
 * They cover the rowtype command and reuse of an existing type when the same name-type pairs
 * arrive in another order. They also cover matching with FindTypeWithProperties and the naming of
 * generated types. Make builds a pocket of names and a pocket of saved Type handles. It puts them
 * in the slots of a DATA_HANDLER_INFO and calls MakeDataType against the given AssemblyBuilder.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using Telsalin.Data;
using Xunit;

public unsafe class RowTests
{
    [Fact]
    public void RowTypeMadeReadSetAndDescribed()
    {
        Host.Start();
        Host.Run("rac = load mscorlib.dll");
        Host.Run("rs = istype rac System.String");
        Host.Run("ri = istype rac System.Int32");
        Host.Run("rt = rowtype Person ('Name' 'Age') (rs ri)");
        Host.Run("rr = new rt");
        // Before anything is set, the Int32 Age property reads back as BOOL [] 0 rather than as an
        // SINT.
        Assert.Equal("BOOL [] 0", Host.Show(Host.Run("call rr Age")));
        Host.Run("call rr Name 'Ann'");
        Host.Run("call rr Age 42");
        Assert.Equal("WCHAR16 [3] 'Ann'", Host.Show(Host.Run("call rr Name")));
        Assert.Equal("SINT [] 42", Host.Show(Host.Run("call rr Age")));
        Host.Run("rt2 = rowtype Person ('Age' 'Name') (ri rs)");
        // Age-then-Name pairs match the existing Name-then-Age type, so no second type is made.
        Assert.Same(Module1.GetSavedObject(Host.Handle("rt")), Module1.GetSavedObject(Host.Handle("rt2")));
        Host.Run("rd = call rr MyProperties");
        // The description keeps the order of the first rowtype call. Types come back as references
        // to the RuntimeType objects.
        Assert.Equal("PNTR [2] (WCHAR16 [4] 'Name') (WCHAR16 [3] 'Age')", Host.Show(Host.Run("getfield rd _prop_names")));
        Assert.Equal("PNTR [2] (REF [] #System.RuntimeType:System.String) (REF [] #System.RuntimeType:System.Int32)", Host.Show(Host.Run("getfield rd _prop_types")));
    }

    /// <summary>A new row type in the assembly, with columns of the names and types.</summary>
    private static Type Make(AssemblyBuilder a, string[] names, params Type[] types)
    {
        Pocket* np = Pocket.Make(ELTYPES.APLPNTR, names.Length);
        Pocket* tp = Pocket.Make(ELTYPES.APLREF, types.Length);
        // The i-th name pairs with the i-th type. The loop runs over names.Length, so types needs
        // at least that many entries.
        for (int i = 0; i < names.Length; i++)
        {
            ((Pocket**)Pocket.Data(np))[i] = Host.Chars(names[i], false);
            ((tagGCHANDLE**)Pocket.Data(tp))[i] = Module1.SaveObject(types[i]);
        }
        DATA_HANDLER_INFO info;
        info.names = Host.Slot(np);
        info.types = Host.Slot(tp);
        // "Row" is the prefix for the generated name; the column count is the number of names.
        return Module1.MakeDataType(&info, typeof(TelsalinRow), a, "Row", names.Length);
    }

    private static AssemblyBuilder NewAssembly()
    {
        return AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("RowTests"), AssemblyBuilderAccess.Run);
    }

    [Fact]
    public void FindTypeWithPropertiesPairsEachNameWithItsType()
    {
        Type t = Make(NewAssembly(), new[] { "Name", "Age" }, typeof(string), typeof(int));
        Type[] found = { typeof(TelsalinRow), t };
        // Order does not matter, but every name must keep its own type. Swapped types, a subset,
        // or an unknown name all give null, and the TelsalinRow base in the list never matches.
        Assert.Same(t, Module1.FindTypeWithProperties(found, new[] { "Age", "Name" }, new[] { typeof(int), typeof(string) }));
        Assert.Null(Module1.FindTypeWithProperties(found, new[] { "Name", "Age" }, new[] { typeof(int), typeof(string) }));
        Assert.Null(Module1.FindTypeWithProperties(found, new[] { "Name" }, new[] { typeof(string) }));
        Assert.Null(Module1.FindTypeWithProperties(found, new[] { "Name", "Born" }, new[] { typeof(string), typeof(int) }));
    }

    [Fact]
    public void GeneratedNameCountsTheAssemblysTypesInHex()
    {
        AssemblyBuilder a = NewAssembly();
        Type t = Make(a, new[] { "C" }, typeof(int));
        // The first type in a fresh assembly gets eight hex zeros, and its module scope name adds
        // _module.
        Assert.Equal("Row_00000000", t.FullName);
        Assert.Equal("Row_00000000_module", t.Module.ScopeName);
        for (int i = 1; i < 10; i++)
            Make(a, new[] { "C" + i }, typeof(int));
        // Asking again for column C returns the existing type instead of counting a new one. The
        // next new type is the tenth, so its suffix is hex 0000000a.
        Assert.Same(t, Make(a, new[] { "C" }, typeof(int)));
        Assert.Equal("Row_0000000a", Make(a, new[] { "D" }, typeof(int)).FullName);
    }
}
