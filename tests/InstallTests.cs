/*
 * Checks AddAPLSupport, which edits the v2 machine.config under the folder named by the
 * TELSALIN_NETINSTALLDIR environment variable. Run builds that folder with a v4 subfolder and,
 * when text is given, a v2 config file, then makes the call. It sets the variable just for the
 * call and clears it in finally. The tests read the v2 file back with XmlDocument and check the
 * compiler entries and settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Xunit;

public unsafe class InstallTests
{
    private const string Provider = "Telsalin.Compiler.TelsalinCodeProvider,dyalogprovider,Version=11.0.1.0,Culture=neutral,PublicKeyToken=eb5ebc232de94dcf";

    /// <summary>An install folder with a v4 folder and, when given, a v2 machine.config; runs AddAPLSupport on it.</summary>
    private static int Run(string dir, string v2config)
    {
        // The v4 folder is always created, but a v2 config exists only when text is given.
        Directory.CreateDirectory(Path.Combine(dir, "v4.0.30319"));
        if (v2config != null)
        {
            Directory.CreateDirectory(Path.Combine(dir, "v2.0.50727", "config"));
            File.WriteAllText(Path.Combine(dir, "v2.0.50727", "config", "machine.config"), v2config);
        }
        Environment.SetEnvironmentVariable("TELSALIN_NETINSTALLDIR", dir);
        // The tests expect 1 after an edit and when no v2 file exists, and 0 when the file is not
        // XML.
        try { return Module1.AddAPLSupport(null); }
        finally { Environment.SetEnvironmentVariable("TELSALIN_NETINSTALLDIR", null); }
    }

    private static string NewDir()
    {
        // A fresh GUID in each folder name keeps separate runs apart, and the "N" format gives 32
        // hex digits with no hyphens.
        return Path.Combine(Path.GetTempPath(), "telsalin-install-" + Guid.NewGuid().ToString("N"));
    }

    [Fact]
    public void CompilersAddedToCopiedMachineConfig()
    {
        string dir = NewDir();
        string v4 = Path.Combine(dir, "v4.0.30319", "machine.config");
        // The machine's own config is copied into both the v4 and the v2 folders, so the edit
        // works on a real file while the v4 copy must stay unchanged.
        string original = File.ReadAllText(RuntimeEnvironment.SystemConfigurationFile);
        Directory.CreateDirectory(Path.GetDirectoryName(v4));
        File.WriteAllText(v4, original);
        Assert.Equal(1, Run(dir, original));
        var doc = new XmlDocument();
        doc.Load(Path.Combine(dir, "v2.0.50727", "config", "machine.config"));
        foreach (string path in new[] { "/configuration/system.web/compilation/compilers", "/configuration/system.codedom/compilers" })
        {
            // Each of the two compiler sections gets three entries for the language, for .apl,
            // .apln and .dws in that order, and the third carries the provider type.
            XmlNodeList l = doc.SelectNodes(path + "/compiler[@language='telsalin']");
            Assert.Equal(3, l.Count);
            Assert.Equal(".apl .apln .dws", string.Join(" ", new[] { 0, 1, 2 }.Select(i => l[i].Attributes["extension"].Value)));
            Assert.Equal(Provider, l[2].Attributes["type"].Value);
        }
        // The edit also sets compilation debug to true and the processModel user name to SYSTEM.
        Assert.Equal("true", doc.SelectSingleNode("/configuration/system.web/compilation/@debug").Value);
        Assert.Equal("SYSTEM", doc.SelectSingleNode("/configuration/system.web/processModel/@userName").Value);
        Assert.Equal(original, File.ReadAllText(v4));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void ExistingEntryRewrittenAndWebCompilersUnderCompilation()
    {
        string dir = NewDir();
        // A compilers list placed directly under system.web is left with its one entry, and the
        // three new entries go under system.web/compilation/compilers. The existing codedom .apl
        // entry gets the provider type and stays the only .apl entry.
        Assert.Equal(1, Run(dir, "<configuration><system.web><compilers><compiler language='c#' extension='.cs' /></compilers></system.web>" +
            "<system.codedom><compilers><compiler language='telsalin' extension='.apl' type='Old' /><compiler language='c#' extension='.cs' /></compilers></system.codedom></configuration>"));
        var doc = new XmlDocument();
        doc.Load(Path.Combine(dir, "v2.0.50727", "config", "machine.config"));
        XmlNodeList apl = doc.SelectNodes("//system.codedom/compilers/compiler[@extension='.apl']");
        Assert.Equal(1, apl.Count);
        Assert.Equal(Provider, apl[0].Attributes["type"].Value);
        Assert.Equal(1, doc.SelectNodes("/configuration/system.web/compilers/compiler").Count);
        Assert.Equal(3, doc.SelectNodes("/configuration/system.web/compilation/compilers/compiler").Count);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void NoFilesAndNotXml()
    {
        string dir = NewDir();
        // The second call reuses the same folder and writes text that is not XML into the v2 file.
        Assert.Equal(1, Run(dir, null));
        Assert.Equal(0, Run(dir, "not xml"));
        Directory.Delete(dir, true);
    }
}
