/*
 * Commands for application domains: the bridge started in a domain of its own, reached through
 * that domain's block of entry points, and unloaded.
 *   d = domain Name              InitBridge with a name: the new domain's handle; prints its block and ids
 *   domain                       InitBridge without a name: this domain's block
 *   domainid d                   GetAppDomainID of the handle (null gives -1)
 *   thunk d init                 through d's block: InitBridge without a name, run inside d (its block)
 *   thunk d load System.Web.dll  through d's block: _LoadAssemblies inside d; 1 when it gave a cache
 *   thunk d typeorns A.B,C.D     through d's block: _IsTypeOrNamespace over d's assemblies
 *                                (a block whose first slot is zero is not called through)
 *   invalidate d                 .NET code in d calls AppDomainThunks.Invalidate; prints the first two slots
 *   register d                   .NET code in d registers a namespace that reports its disposal
 *   bin d [1]                    BinAppDomain: 1 when unloaded; with 1 the handle is deleted and cleared
 */
using System;
using System.Collections.Generic;

internal static unsafe partial class Host
{
    /// <summary>The block that InitBridge gave for each domain handle.</summary>
    private static readonly Dictionary<IntPtr, long> blocks = new Dictionary<IntPtr, long>();

    internal static Pocket* Cmd_domain(string rest)
    {
        tagGCHANDLE* h = null;
        if (rest.Length == 0)
            return Number(Module1.InitBridge((long)sd, null, &h));
        long block;
        fixed (char* cp = rest)
            block = Module1.InitBridge((long)sd, cp, &h);
        if (h == null)
            return null;
        blocks[(IntPtr)h] = block;
        Say("block " + block + ", domain id " + Module1.GetAppDomainID((int*)sd, h) + " (this domain " + AppDomain.CurrentDomain.Id + ")");
        return Ref(h);
    }

    internal static Pocket* Cmd_domainid(string rest)
    {
        return Number(Module1.GetAppDomainID((int*)sd, Handle(rest)));
    }

    internal static Pocket* Cmd_thunk(string rest)
    {
        AppDomainThunkBlock* b = (AppDomainThunkBlock*)blocks[(IntPtr)Handle(Word(ref rest))];
        string what = Word(ref rest);
        if (b->InitBridge == null)
        {
            Say("block invalidated");
            return null;
        }
        fixed (char* cp = rest)
            switch (what)
            {
                case "init": return Number(((delegate* unmanaged[Cdecl]<long, char*, tagGCHANDLE**, long>)b->InitBridge)((long)sd, null, null));
                case "load": return Number(((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagGCHANDLE*, tagGCHANDLE*, char*, tagGCHANDLE*>)b->LoadAssemblies)(sd, null, null, cp) != null ? 1 : 0);
                case "typeorns": return Number(((delegate* unmanaged[Cdecl]<char*, int>)b->IsTypeOrNamespace)(cp));
                default: throw new FormatException("no entry " + what);
            }
    }

    internal static Pocket* Cmd_invalidate(string rest)
    {
        tagGCHANDLE* h = Handle(rest);
        ((AppDomain)Module1.GetSavedObject(h)).DoCallBack(AppDomainThunks.Invalidate);
        long* b = (long*)blocks[(IntPtr)h];
        Say("slots " + b[0] + " " + b[1]);
        return null;
    }

    internal static Pocket* Cmd_register(string rest)
    {
        ((AppDomain)Module1.GetSavedObject(Handle(rest))).DoCallBack(RegisterNamespace);
        return null;
    }

    private static void RegisterNamespace()
    {
        AppDomainThunks.AddNamespaceToDisposeList(new HostNamespace());
    }

    /// <summary>A namespace of .NET code in a domain that says when it is disposed of.</summary>
    private class HostNamespace : INamespaceDisposer
    {
        public void DisposeOfNamespace()
        {
            Console.WriteLine("namespace disposed in domain " + AppDomain.CurrentDomain.FriendlyName);
        }
    }

    internal static Pocket* Cmd_bin(string rest)
    {
        Pocket* p = Value(Word(ref rest));
        tagGCHANDLE** slot = (tagGCHANDLE**)Pocket.Data(p);
        return Number(Module1.BinAppDomain((int*)sd, slot, rest == "1" ? 1 : 0));
    }
}
