/*
 * Checks that the host can create, reach and unload separate application domains, each test
 * driving a child process through its input and output. Stand launches the current process's own
 * executable with the path of TelsalinHost.exe as its argument, writes every command at once and
 * collects the whole output. After finds the line that echoes a command as "> command" and reads
 * the lines below it. OneBlockPerDomain instead calls InitBridge in this process after Host.Start.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public unsafe class DomainTests
{
    /// <summary>
    /// Runs the stand-in in a process of its own, as a new domain takes the default domain's
    /// setup and only the stand-in's finds the bridge; gives its output lines.
    /// </summary>
    private static string[] Stand(params string[] commands)
    {
        var psi = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName,
            "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TelsalinHost.exe") + "\"")
        { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        using (Process p = Process.Start(psi))
        {
            p.StandardInput.Write(string.Join("\n", commands) + "\n");
            // Closing standard input lets the child reach end of input and exit, so ReadToEnd can
            // finish.
            p.StandardInput.Close();
            string o = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // Carriage returns are removed so that lines compare equal to the expected strings
            // whichever line ending the child writes.
            return o.Replace("\r", "").Split('\n');
        }
    }

    /// <summary>The n-th line after the echo of the command.</summary>
    private static string After(string[] lines, string command, int n = 1)
    {
        // IndexOf returns -1 when no line echoes the command, so with n = 1 this reads the first
        // line of output.
        return lines[Array.IndexOf(lines, "> " + command) + n];
    }

    [Fact]
    public void DomainMadeReachedAndUnloaded()
    {
        string[] o = Stand("here = domain", "d = domain TestBridge", "thunk d init", "register d", "bin d 1", "d");
        // The reply to making the domain is split on spaces: field 0 must be "block", field 1
        // (with its trailing comma) must not be 0, and fields 4 and 7 must differ.
        string[] made = After(o, "d = domain TestBridge").Split(' ');
        Assert.Equal("block", made[0]);
        Assert.NotEqual("0,", made[1]);
        Assert.NotEqual(made[4], made[7].TrimEnd(')'));
        // The thunk init reply is a DOUB scalar equal to field 1 of the block line, and it differs
        // from the answer in the current domain.
        Assert.Equal("DOUB [] " + made[1].TrimEnd(','), After(o, "thunk d init"));
        Assert.NotEqual(After(o, "here = domain"), After(o, "thunk d init"));
        // Unloading prints a line naming the domain before the Boolean result, and afterwards d
        // reads back as a null reference.
        Assert.Equal("namespace disposed in domain TestBridge", After(o, "bin d 1"));
        Assert.Equal("BOOL [] 1", After(o, "bin d 1", 2));
        Assert.Equal("REF [] #null", After(o, "d"));
    }

    [Fact]
    public void OneBlockPerDomain()
    {
        Host.Start();
        // Calling InitBridge twice with the same pointer returns the same value, and that value
        // equals AppDomainThunks.Thunks.
        long first = Module1.InitBridge((long)Host.sd, null, null);
        Assert.Equal(AppDomainThunks.Thunks, first);
        Assert.Equal(first, Module1.InitBridge((long)Host.sd, null, null));
    }

    [Fact]
    public void InvalidateAndUnloadFailures()
    {
        // After invalidate, the block reports "slots 0" and then something other than "0", and
        // thunk init answers "block invalidated". For d, bin succeeds once, after which domainid
        // gives -1 and bin d 1 returns 0. For e the order is reversed: bin e 1 succeeds and bin e
        // then returns 0. domainid of null also gives -1.
        string[] o = Stand("d = domain T2", "invalidate d", "thunk d init", "bin d", "domainid d", "bin d 1", "e = domain T3", "bin e 1", "bin e", "domainid null");
        Assert.StartsWith("slots 0 ", After(o, "invalidate d"));
        Assert.NotEqual("slots 0 0", After(o, "invalidate d"));
        Assert.Equal("block invalidated", After(o, "thunk d init"));
        Assert.Equal("BOOL [] 1", After(o, "bin d"));
        Assert.Equal("SINT [] -1", After(o, "domainid d"));
        Assert.Equal("BOOL [] 0", After(o, "bin d 1"));
        Assert.Equal("BOOL [] 1", After(o, "bin e 1"));
        Assert.Equal("BOOL [] 0", After(o, "bin e"));
        Assert.Equal("SINT [] -1", After(o, "domainid null"));
    }
}
