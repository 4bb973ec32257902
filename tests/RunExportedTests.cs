/*
 * Tests of assemblies built by ExportTests.Export and run against the engine. They cover instance
 * creation and disposal as counted by Diagnostics, per-instance property values, and how isolation
 * mode is resolved in a separate AppDomain. They also cover initial field values, and failures
 * during instance creation or workspace loading. The static constructor points TELSALIN_ENGINE at
 * this test assembly before any test in the class runs.
 */
using System;
using System.IO;
using System.Reflection;
using Telsalin;
using Xunit;

public unsafe class RunExportedTests
{
    static RunExportedTests()
    {
        Environment.SetEnvironmentVariable("TELSALIN_ENGINE", typeof(Host).Assembly.Location);
    }

    [Fact]
    public void InstancesCallTheEngine()
    {
        Type t = ExportTests.Export("Rx1", "null", 0, "fn NS Add System.Int32(System.Int32 a, System.Int32 b)",
            "fn NS Longer static System.Int32(System.String a, System.String b)", "field NS Size property System.Int32").GetType("Rx1");
        // The counters are captured first and compared as differences, so activity before this
        // test does not affect the checks.
        long created = Diagnostics.CreateCount, disposed = Diagnostics.DisposeCount;
        // Longer is static and is invoked with a null target; for "a" and "bc" it returns -1.
        Assert.Equal(-1, t.GetMethod("Longer").Invoke(null, new object[] { "a", "bc" }));
        var a = (IDisposable)Activator.CreateInstance(t);
        var b = (IDisposable)Activator.CreateInstance(t);
        Assert.Equal(created + 2, Diagnostics.CreateCount);
        Assert.Equal(5, t.GetMethod("Add").Invoke(a, new object[] { 2, 3 }));
        PropertyInfo size = t.GetProperty("Size");
        size.SetValue(a, 7);
        Assert.Equal(7, size.GetValue(a));
        // b still reads 3 after a was set to 7, so Size is stored per instance.
        Assert.Equal(3, size.GetValue(b));
        Assert.True(ToDyalog.InterfacesFromObject(a) != null);
        a.Dispose();
        b.Dispose();
        // Disposing a a second time does not raise the count; only the two first disposals are
        // counted.
        a.Dispose();
        Assert.Equal(disposed + 2, Diagnostics.DisposeCount);
    }

    [Fact]
    public void StricterIsolationWins()
    {
        ExportTests.Export("Rx2", "null", 3);
        string config = Path.Combine(Path.GetTempPath(), "telsalin-tests", "isolation.config");
        // The new domain reads this file as its configuration, which asks for application
        // isolation.
        File.WriteAllText(config, "<configuration><appSettings><add key='DyalogIsolationMode' value='dyalogisolationapplication'/></appSettings></configuration>");
        AppDomain d = AppDomain.CreateDomain("isolation", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
        d.DoCallBack(IsolationSettings);
        // mscorlib has no attribute, so it takes the configured ISOLATION_APP. Rx2 was exported
        // with 3 as its third argument and reports ISOLATION_LOCAL despite the configuration.
        Assert.Equal("ISOLATION_APP ISOLATION_LOCAL", d.GetData("result"));
        AppDomain.Unload(d);
    }

    /// <summary>In the domain: the setting against no attribute, and against a stricter one.</summary>
    private static void IsolationSettings()
    {
        Assembly local = Assembly.LoadFrom(Path.Combine(Path.GetTempPath(), "telsalin-tests", "Rx2.dll"));
        // The result goes back through domain data because statics are not shared between
        // AppDomains.
        AppDomain.CurrentDomain.SetData("result", ToDyalog.GetIsolationSetting(typeof(object).Assembly) + " " + ToDyalog.GetIsolationSetting(local));
    }

    [Fact]
    public void FieldsStartWithTheirInitialValues()
    {
        Type t = ExportTests.Export("Rx3", "null", 0, "field NS Total System.Int32 10", "field NS Name System.String 'ab'",
            "field NS Count static System.Double 2.5").GetType("Rx3");
        // The instance is built through the constructor that takes an interpreter. Instance fields
        // come from their specs, and the static Count is read with a null target.
        object o = Activator.CreateInstance(t, new object[] { new TelsalinInterpreter { sdyalog = Host.sd } });
        Assert.Equal(10, t.GetField("Total").GetValue(o));
        Assert.Equal("ab", t.GetField("Name").GetValue(o));
        Assert.Equal(2.5, t.GetField("Count").GetValue(null));
        // An unknown field name throws, and the message names the field.
        var e = Assert.Throws<DyalogInitFieldException>(() => new ToDyalog(IntPtr.Zero, IntPtr.Zero, 0, 0).InitializeInstanceField(o, t, "Nope"));
        Assert.Equal("The field Nope could not be initialized", e.Message);
    }

    [Fact]
    public void RefusedInstance()
    {
        Host.Start();
        var td = new ToDyalog((IntPtr)Host.sd, IntPtr.Zero, 9999, 0);
        // An instance request carrying 9999 as the third constructor argument is refused with
        // DyalogCreateInstanceException.
        Assert.Throws<DyalogCreateInstanceException>(() => td.InstanceCreate(new object(), null));
        // A workspace that cannot be read: the block made for it is released
        var probe = new BlockProbe();
        Assert.ThrowsAny<IOException>(() => probe._ToDyalog(typeof(RunExportedTests).Assembly, "Tests", "Nope", 0, null, null));
        Assert.False(probe.HoldsBlock);
    }

    private class BlockProbe : ToDyalog
    {
        public BlockProbe() : base(IntPtr.Zero, IntPtr.Zero, 0, 0) { }
        /// <summary>
        /// The check reads the inherited sdyalog field; null means no block is held.
        /// </summary>
        public bool HoldsBlock => sdyalog != null;
    }
}
