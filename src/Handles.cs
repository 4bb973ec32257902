/*
 * The bridge's handle layer: .NET objects held for the interpreter through GCHandles kept in
 * blocks from the process heap, the status lines the bridge shows in the session, and where the
 * running program lives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>The handle blocks whose objects are alive, in the order they were made.</summary>
    internal static readonly List<IntPtr> LiveHandles = new List<IntPtr>();

    /// <summary>What a destroyed handle holds: a weak handle with no target.</summary>
    private static readonly GCHandle DeadHandle = GCHandle.Alloc(null, GCHandleType.Weak);

    internal static unsafe tagGCHANDLE* DoSaveObject(object obj, GCHandleType type)
    {
        if (obj == null)
            return null;
        tagGCHANDLE* h = AllocGCHandle();
        *(long*)h = (long)GCHandle.ToIntPtr(GCHandle.Alloc(obj, type));
        lock (LiveHandles)
            LiveHandles.Add((IntPtr)h);
        return h;
    }

    internal static unsafe bool IsValidHandle(tagGCHANDLE* h)
    {
        return h != null && *(long*)h != 0;
    }

    /// <summary>
    /// Frees the GCHandle; the block then holds a handle with no target, so a later read finds
    /// no object and the handle reports itself as not allocated.
    /// </summary>
    internal static unsafe void DestroyHandle(tagGCHANDLE* h)
    {
        if (!IsValidHandle(h))
            return;
        IntPtr value = (IntPtr)(*(long*)h);
        if (value == GCHandle.ToIntPtr(DeadHandle))
            return;
        GCHandle.FromIntPtr(value).Free();
        *(long*)h = (long)GCHandle.ToIntPtr(DeadHandle);
        lock (LiveHandles)
            LiveHandles.Remove((IntPtr)h);
    }

    internal static unsafe void OutputStatusString(sTelsalinInterfaces* sdyalog, int line, string text, int source)
    {
        if (sdyalog == null || sdyalog->StatusOutput == null)
            return;
        fixed (char* cp = text ?? "")
            ((delegate*<void*, int, char*, int, void>)sdyalog->StatusOutput)(sdyalog, line, cp, source);
    }

    internal static unsafe void OutputStatusString(sTelsalinInterfaces* sdyalog, int line, string text, StatusOutputSource source)
    {
        OutputStatusString(sdyalog, line, text, (int)source);
    }

    /// <summary>The folder of the running program, with no separator at its end.</summary>
    internal static string ExeFilePath()
    {
        Assembly exe = Assembly.GetEntryAssembly();
        string dir = exe != null ? Path.GetDirectoryName(exe.Location) : AppDomain.CurrentDomain.BaseDirectory;
        return dir.TrimEnd(Path.DirectorySeparatorChar);
    }
}

/// <summary>Assembly names as the interpreter may give them, resolved to full names.</summary>
internal static class AssemblyAlias
{
    /// <summary>
    /// A simple name of an assembly loaded in the domain gives that assembly's full name; any
    /// other name comes back as it is.
    /// </summary>
    internal static string ResolveAssemblyAlias(string name)
    {
        string simple = name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - 4) : name;
        foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            if (string.Equals(a.GetName().Name, simple, StringComparison.OrdinalIgnoreCase))
                return a.FullName;
        return name;
    }
}
