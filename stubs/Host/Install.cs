/*
 * Commands for install support: the interpreter's compilers registered in each machine.config.
 *   addsupport [64] [folder]   AddAPLSupport (AddAPLSupport64 with 64); a folder given is first set
 *                              as the install folder setting (environment TELSALIN_NETINSTALLDIR)
 *   netconfig                  GetNetConfigFile into a buffer of 260: its result; prints the buffer
 */
using System;

internal static unsafe partial class Host
{
    internal static Pocket* Cmd_addsupport(string rest)
    {
        bool is64 = rest.StartsWith("64");
        if (is64)
            Word(ref rest);
        if (rest.Length != 0)
            Environment.SetEnvironmentVariable("TELSALIN_NETINSTALLDIR", rest);
        return Number(is64 ? Module1.AddAPLSupport64(null) : Module1.AddAPLSupport(null));
    }

    internal static Pocket* Cmd_netconfig(string rest)
    {
        char* buf = stackalloc char[260];
        buf[0] = '\0';
        int n = Module1.GetNetConfigFile(buf, 260);
        Say("buffer: " + new string(buf));
        return Number(n);
    }
}
