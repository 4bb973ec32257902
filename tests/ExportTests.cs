/*
 * Checks that an interpreter class can be exported as a .NET assembly and read back by reflection.
 * Export writes a small workspace file and then runs host commands in order: load mscorlib, create
 * the workspace with newws, create the class, apply the member commands, and save. It then loads
 * the saved dll from its bytes. Each test uses its own class name, so the files of different tests
 * are kept apart.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

public unsafe class ExportTests
{
    /// <summary>
    /// Every Export call shares this lock, so the host command sequences of two exports never
    /// interleave.
    /// </summary>
    private static readonly object Exporting = new object();

    /// <summary>
    /// Exports class `name` (functions Add, Longer; field Size in the engine) through the stand-in,
    /// with the member commands given (NS stands for the workspace and class), and loads the file.
    /// </summary>
    internal static Assembly Export(string name, string vers, int isolation, params string[] members)
    {
        Host.Start();
        string dir = Path.Combine(Path.GetTempPath(), "telsalin-tests");
        Directory.CreateDirectory(dir);
        string ws = Path.Combine(dir, name + ".tws");
        // The class line is followed by two functions and a field, which the tests' member
        // commands refer to by name.
        File.WriteAllText(ws, "class " + name + "\nfn Add plus\nfn Longer cmplen\nfield Size 3\n");
        lock (Exporting)
        {
            Host.Run("xac = load mscorlib.dll");
            // The isolation level and the name of the version matrix go into the newws command as
            // given, and "-x 1" is read back later by GetCommandLineAttribute.
            Host.Run($"{name}ws = newws {dir}/{name}.dll {isolation} 1 {vers} -x 1");
            Host.Run($"{name}ns = newclass {name}ws xac {name}");
            foreach (string m in members)
                Host.Run(m.Replace("NS", $"{name}ws {name}ns"));
            Assert.Equal("BOOL [] 1", Host.Show(Host.Run($"save {name}ws {ws}")));
        }
        // Loading from bytes means the loaded assembly does not hold the dll file open, so a later
        // export can overwrite it.
        return Assembly.Load(File.ReadAllBytes(Path.Combine(dir, name + ".dll")));
    }

    [Fact]
    public void ExportSavedAndInspected()
    {
        // Each row of the 2 by 2 matrix gives an attribute name and its value.
        Host.Run("ex1vers = 2 2 rho 'AssemblyVersion' '1.2.3.4' 'AssemblyTitle' 'Calc'");
        Assembly a = Export("Ex1", "ex1vers", 3, "fn NS Add System.Int32(System.Int32 a, System.Int32 b)",
            "field NS Total System.Int32 10", "field NS Size property System.Int32", "event NS Changed System.EventHandler");
        Type t = a.GetType("Ex1");
        MethodInfo add = t.GetMethod("Add");
        Assert.Equal("Int32 Add(Int32, Int32)", add.ToString());
        Assert.Equal(new[] { "a", "b" }, add.GetParameters().Select(p => p.Name));
        // The initial value 10 given for Total appears as one InitialFieldValue attribute, and
        // Size, declared as a property, becomes an int property.
        Assert.Single(t.GetField("Total").GetCustomAttributes(typeof(InitialFieldValue), false));
        Assert.Equal(typeof(int), t.GetProperty("Size").PropertyType);
        Assert.Equal(typeof(EventHandler), t.GetEvent("Changed").EventHandlerType);
        Assert.True(typeof(IDisposable).IsAssignableFrom(t));
        Assert.Equal(new Version(1, 2, 3, 4), a.GetName().Version);
        Assert.Equal("Calc", a.GetCustomAttribute<AssemblyTitleAttribute>().Title);
        Assert.Equal("-x 1", ToDyalog.GetCommandLineAttribute(a));
        Assert.Equal(1, a.GetCustomAttribute<TelsalinDebugAttribute>().debug);
        // The bytes of the workspace file are embedded in the assembly in a BinaryAttribute.
        Assert.Equal(File.ReadAllBytes(Path.Combine(Path.GetTempPath(), "telsalin-tests", "Ex1.tws")), a.GetCustomAttribute<BinaryAttribute>()._ws);
    }

    [Fact]
    public void VersionRowsWarnAndGoOn()
    {
        // The three rows are an invalid version string, an attribute type that does not exist, and
        // a valid company.
        Host.Run("ex2vers = 3 2 rho 'AssemblyVersion' '1.x' 'NoSuchThing' 'v' 'AssemblyCompany' 'Co'");
        Host.output.Clear();
        Assembly a = Export("Ex2", "ex2vers", 0);
        string output = Host.output.ToString();
        Assert.Contains("status 4: Invalid AssemblyVersionAttribute \"1.x\"", output);
        Assert.Contains("status 4: CustomAttribute type \"NoSuchThing\" could not be found", output);
        Assert.Equal(new Version(0, 0, 0, 0), a.GetName().Version);
        Assert.Equal("0.0.0.0", a.GetCustomAttribute<AssemblyVersionAttribute>().Version);
        Assert.Equal("Co", a.GetCustomAttribute<AssemblyCompanyAttribute>().Company);
    }

    [Fact]
    public void IsolationReadBackByTheReader()
    {
        // Isolation 2 given to newws reads back as ISOLATION_APP. An assembly that was not made by
        // export, such as mscorlib, reads as ISOLATION_PROCESS.
        Assert.Equal(ISOLATION.ISOLATION_APP, ToDyalog.GetIsolationAttribute(Export("Ex3", "null", 2)));
        Assert.Equal(ISOLATION.ISOLATION_PROCESS, ToDyalog.GetIsolationAttribute(typeof(object).Assembly));
    }

    [Fact]
    public void OverloadsOfOneFunction()
    {
        // Three signatures separated by semicolons give three overloads of Add: an instance int
        // version, a static double version, and one that takes and returns the class itself.
        Type t = Export("Ex4", "null", 0, "fn NS Add System.Int32(System.Int32 a, System.Int32 b); static System.Double(System.Double x); Ex4(Ex4 other)").GetType("Ex4");
        var adds = t.GetMethods().Where(m => m.Name == "Add").ToArray();
        Assert.Equal(3, adds.Length);
        Assert.Equal("x", adds.Single(m => m.IsStatic).GetParameters()[0].Name);
        Assert.Equal(t, adds.Single(m => m.ReturnType == t).GetParameters()[0].ParameterType);
        Assert.Equal(typeof(int), adds.Single(m => m.GetParameters().Length == 2).ReturnType);
    }
}
