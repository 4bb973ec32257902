/*
 * Checks loading assemblies into a cache and resolving type and namespace names against it, and
 * checks the handles that keep .NET objects for the interpreter. SaveObject gives a handle and
 * GetSavedObject reads it back. DeleteSavedObject frees the object and returns it, and
 * DestroyHandle then removes the handle from LiveHandles.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using Xunit;

public unsafe class HandleTests
{
    [Fact]
    public void LoadAssembliesAndResolveNames()
    {
        Host.Start();
        Host.Run("ac = load mscorlib.dll,System.Xml.dll,System.Windows.Forms.dll");
        Assert.Equal("REF [] #System.RuntimeType:System.Xml.XmlDocument", Host.Show(Host.Run("istype ac System.Xml.XmlDocument")));
        Assert.Equal("BOOL [] 1", Host.Show(Host.Run("isnamespace ac System.Collections")));
        Assert.Equal("BOOL [] 0", Host.Show(Host.Run("isnamespace ac System.Xml.XmlDocument")));
        // A generic name given without its arity suffix resolves to the generic type definition.
        Assert.True(Module1._IsType(Host.Handle("ac"), "System.Collections.Generic.List").IsGenericTypeDefinition);
        Assert.True(Host.Run("istype ac No.Such.Type") == null);
        // A cache holding a dynamic assembly still answers a name it does not know
        var ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("HandleTestsDyn"), AssemblyBuilderAccess.Run);
        fixed (char* cp = "mscorlib.dll")
            Assert.Null(Module1._IsType((AssemblyCache)Module1.GetSavedObject(Module1._LoadAssemblies(Host.sd, null, Module1.SaveObject(ab), cp)), "No.Such.Type"));
        Host.Run("t = istype ac System.Environment");
        // nested finds a nested type by its simple name, here Environment+SpecialFolder.
        Assert.Equal("REF [] #System.RuntimeType:System.Environment+SpecialFolder", Host.Show(Host.Run("nested t SpecialFolder")));
    }

    [Fact]
    public void IsTypeOrNamespaceMatchesFullNames()
    {
        // The argument is a comma-separated list. The first call gives 1 because
        // System.Collections is a namespace even though System.Foo is not. The result is -1 when
        // no entry matches, or when an entry is only a prefix of a namespace, as
        // System.Collections.Gen is.
        Assert.Equal(1, Module1._IsTypeOrNamespace("System.Foo,System.Collections"));
        Assert.Equal(-1, Module1._IsTypeOrNamespace("No.Such,Nowhere.Thing"));
        Assert.Equal(-1, Module1._IsTypeOrNamespace("System.Collections.Gen"));
    }

    [Fact]
    public void NullAndFreedHandles()
    {
        // Saving null gives a null handle, and reading a null handle gives null.
        Assert.True(Module1.SaveObject(null) == null);
        Assert.Null(Module1.GetSavedObject(null));
        tagGCHANDLE* h = Module1.SaveObject("x");
        Assert.Equal(1u, Module1.IsAllocated(h));
        // After deletion the handle still exists but is no longer allocated, and DestroyHandle
        // then removes it from LiveHandles.
        Assert.Equal("x", Module1.DeleteSavedObject(h));
        Assert.Null(Module1.GetSavedObject(h));
        Assert.Equal(0u, Module1.IsAllocated(h));
        Module1.DestroyHandle(h);
        Assert.DoesNotContain((IntPtr)h, Module1.LiveHandles);
    }

    [Fact]
    public void FindOneAssemblyMatchesFileName()
    {
        var all = AppDomain.CurrentDomain.GetAssemblies();
        // Matching is on the file name including its extension: "System.Xml.dll" finds the
        // assembly, but the bare name does not.
        Assert.Equal(typeof(System.Xml.XmlDocument).Assembly, Module1.FindOneAssembly(all, "System.Xml.dll"));
        Assert.Null(Module1.FindOneAssembly(all, "System.Xml"));
    }

    [Fact]
    public void LoadFailureMessages()
    {
        Host.Start();
        Host.output.Clear();
        Host.Run("load Nope.dll");
        // A failed load prints four non-empty lines: the status line, a line naming the file, and
        // a third line that differs from the second.
        string[] lines = Host.output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(4, lines.Length);
        Assert.Equal("status 4: Assembly load failed:", lines[0]);
        Assert.Contains("Nope.dll", lines[1]);
        Assert.NotEqual(lines[1], lines[2]);
    }
}
