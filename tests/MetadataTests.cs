/*
 * Checks that ReadAssembly reports each public type of an assembly and its public members to the
 * host, which records them as text in Host.metadata. Sample builds a small assembly with
 * Reflection.Emit, saves it to disk and loads it from the file. The internal type Meta.Hidden must
 * not appear in the report.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;

public unsafe class MetadataTests
{
    /// <summary>Saves a small assembly: public Meta.Shape (a field, a constructor, a method, a property) and internal Meta.Hidden.</summary>
    private static Assembly Sample()
    {
        string dir = Path.Combine(Path.GetTempPath(), "telsalin-meta-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // With Save access and a directory, the file is written there when Save is called, and a
        // new GUID folder keeps separate runs apart.
        AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("MetaSample"), AssemblyBuilderAccess.Save, dir);
        ModuleBuilder mb = ab.DefineDynamicModule("MetaSample", "MetaSample.dll");
        TypeBuilder tb = mb.DefineType("Meta.Shape", TypeAttributes.Public);
        tb.DefineField("Sides", typeof(int), FieldAttributes.Public);
        tb.DefineDefaultConstructor(MethodAttributes.Public);
        MethodBuilder area = tb.DefineMethod("Area", MethodAttributes.Public, typeof(double), new[] { typeof(double) });
        // Area returns its own argument: argument 0 is this, so Ldarg_1 loads the first declared
        // parameter.
        area.GetILGenerator().Emit(OpCodes.Ldarg_1);
        area.GetILGenerator().Emit(OpCodes.Ret);
        // SpecialName marks get_Size as an accessor, and SetGetMethod ties it to the Size
        // property.
        MethodBuilder get = tb.DefineMethod("get_Size", MethodAttributes.Public | MethodAttributes.SpecialName, typeof(double), Type.EmptyTypes);
        get.GetILGenerator().Emit(OpCodes.Ldc_R8, 2.0);
        get.GetILGenerator().Emit(OpCodes.Ret);
        tb.DefineProperty("Size", PropertyAttributes.None, typeof(double), null).SetGetMethod(get);
        // Each type must be created with CreateType before the assembly is saved.
        tb.CreateType();
        mb.DefineType("Meta.Hidden", TypeAttributes.NotPublic).CreateType();
        ab.Save("MetaSample.dll");
        return Assembly.LoadFrom(Path.Combine(dir, "MetaSample.dll"));
    }

    [Fact]
    public void ReadAssemblyHandsTypesAndMembers()
    {
        Host.Start();
        // metadata is cleared first so that only this assembly's entries remain.
        Host.metadata.Clear();
        Assert.Equal(1, Module1.ReadAssembly(Host.sd, Sample()));
        // Entries are sorted ordinally because their order is not checked. The type entry gives
        // its base type, System.Object.
        Assert.Equal(new[] {
            "Constructor .ctor in Meta.Shape: Void .ctor()",
            "Field Sides in Meta.Shape: System.Int32 Sides",
            "Method Area in Meta.Shape: Double Area(Double)",
            "Property Size in Meta.Shape: Double Size",
            "TypeInfo Shape in Meta: System.Object" }, Host.metadata.OrderBy(e => e, StringComparer.Ordinal));
    }
}
