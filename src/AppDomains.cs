/*
 * Application domains: the block of entry points through which the interpreter reaches the bridge
 * inside one domain, and the namespaces disposed of when their domain unloads.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// The entry points into the bridge of one application domain, as unmanaged function pointers:
/// a call through one runs in the domain that made the block. AppDomainThunks.Thunks is its
/// address; AppDomainThunks.Invalidate zeroes the first slot, after which the block is not to be
/// called through.
/// </summary>
public unsafe struct AppDomainThunkBlock
{
    /// <summary>Module1.InitBridge; without a name it gives this domain's block.</summary>
    /// <remarks>delegate* unmanaged[Cdecl]&lt;long, char*, tagGCHANDLE**, long&gt;</remarks>
    public void* InitBridge;
    /// <summary>Module1._LoadAssemblies: a handle, valid in this domain, to an assembly cache.</summary>
    /// <remarks>delegate* unmanaged[Cdecl]&lt;sTelsalinInterfaces*, tagGCHANDLE*, tagGCHANDLE*, char*, tagGCHANDLE*&gt;</remarks>
    public void* LoadAssemblies;
    /// <summary>Module1._IsTypeOrNamespace over this domain's assemblies; the list is zero-terminated UTF-16.</summary>
    /// <remarks>delegate* unmanaged[Cdecl]&lt;char*, int&gt;</remarks>
    public void* IsTypeOrNamespace;
}

internal static unsafe class AppDomainThunksImplementation
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate long InitBridgeFn(long sdyalog, char* name, tagGCHANDLE** idomain);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate tagGCHANDLE* LoadAssembliesFn(sDyalogInterfaces* sdyalog, tagGCHANDLE* domain, tagGCHANDLE* ass, char* names);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int IsTypeOrNamespaceFn([MarshalAs(UnmanagedType.LPWStr)] string list);

    // Statics are per domain, so each domain makes its own block once. The delegates stay
    // referenced here to keep their function pointers valid while the domain lives.
    private static readonly Delegate[] entries =
    {
        new InitBridgeFn(Module1.InitBridge),
        new LoadAssembliesFn(Module1._LoadAssemblies),
        new IsTypeOrNamespaceFn(Module1._IsTypeOrNamespace),
    };
    private static readonly long block = MakeBlock();
    private static List<INamespaceDisposer> disposeList;

    private static long MakeBlock()
    {
        IntPtr* b = (IntPtr*)Marshal.AllocHGlobal(entries.Length * IntPtr.Size);
        for (int i = 0; i < entries.Length; i++)
            b[i] = Marshal.GetFunctionPointerForDelegate(entries[i]);
        return (long)b;
    }

    /// <summary>The address of this domain's AppDomainThunkBlock.</summary>
    internal static long Thunks => block;

    /// <summary>Keeps the namespace until this domain unloads, and then disposes of it.</summary>
    internal static void AddNamespaceToDisposeList(INamespaceDisposer ns)
    {
        lock (entries)
        {
            if (disposeList == null)
            {
                disposeList = new List<INamespaceDisposer>();
                AppDomain.CurrentDomain.DomainUnload += DisposeNamespaces;
            }
            disposeList.Add(ns);
        }
    }

    private static void DisposeNamespaces(object sender, EventArgs e)
    {
        lock (entries)
            foreach (INamespaceDisposer ns in disposeList)
                ns.DisposeOfNamespace();
    }
}
