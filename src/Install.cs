/*
 * Install support: where the .NET install folder is, for registering the interpreter's compilers
 * in its machine.config files.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// The .NET install folder, which holds a folder per runtime version (v2.0.50727, v4.0.30319).
    /// The environment variable TELSALIN_NETINSTALLDIR names it when set; otherwise it is the
    /// folder above the running runtime's, and where that is a Framework or Framework64 folder,
    /// the one of the two that is64bit asks for.
    /// </summary>
    internal static DirectoryInfo GetNetInstallDir(int is64bit)
    {
        string dir = Environment.GetEnvironmentVariable("TELSALIN_NETINSTALLDIR");
        if (!string.IsNullOrEmpty(dir))
            return new DirectoryInfo(dir);
        DirectoryInfo root = new DirectoryInfo(RuntimeEnvironment.GetRuntimeDirectory().TrimEnd(Path.DirectorySeparatorChar)).Parent;
        if (root.Name.StartsWith("Framework", StringComparison.OrdinalIgnoreCase))
            root = new DirectoryInfo(Path.Combine(root.Parent.FullName, is64bit != 0 ? "Framework64" : "Framework"));
        return root;
    }
}
