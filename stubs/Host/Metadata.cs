/*
 * Commands for metadata handed to the interpreter; the ReceiveMetadata service keeps the entries
 * of the last command, and each command prints their number and a sample.
 *   metatype System.Text.StringBuilder   _InstallMetaDataForType: the count; samples that type's entries
 *   readassembly /path/to/Sample.dll     ReadAssembly on the assembly there: the count; all entries (up to 20)
 *   metaall                              _ListAllMetaData: the count
 */
using System;
using System.Collections.Generic;
using System.Reflection;

internal static unsafe partial class Host
{
    /// <summary>The entries received for the last command, as "kind name in owner: signature".</summary>
    internal static readonly List<string> metadata = new List<string>();
    private static int metaTypes;

    internal static void Init_Metadata()
    {
        sd->ReceiveMetadata = (delegate*<void*, int, char*, char*, char*, void>)&ReceiveMetadata;
    }

    private static void ReceiveMetadata(void* s, int kind, char* name, char* owner, char* signature)
    {
        MemberTypes k = (MemberTypes)kind;
        if (k == MemberTypes.TypeInfo || k == MemberTypes.NestedType)
            metaTypes++;
        metadata.Add(k + " " + new string(name) + " in " + new string(owner) + ": " + new string(signature));
    }

    private static Pocket* Received(int count, Predicate<string> sample, int most)
    {
        Say("received " + metadata.Count + " entries, " + metaTypes + " of them types");
        foreach (string e in metadata.FindAll(sample))
            if (most-- > 0)
                Say("  " + e);
        return Number(count);
    }

    internal static Pocket* Cmd_metatype(string rest)
    {
        metadata.Clear();
        metaTypes = 0;
        int n = Module1._InstallMetaDataForType(sd, rest);
        string last = Module1.LastName(rest);
        return Received(n, e => e.StartsWith("TypeInfo " + last + " ") || e.Contains(" in " + rest + ":"), 8);
    }

    internal static Pocket* Cmd_readassembly(string rest)
    {
        metadata.Clear();
        metaTypes = 0;
        return Received(Module1.ReadAssembly(sd, Assembly.LoadFrom(rest)), e => true, 20);
    }

    internal static Pocket* Cmd_metaall(string rest)
    {
        metadata.Clear();
        metaTypes = 0;
        return Received(Module1._ListAllMetaData(sd), e => false, 0);
    }
}
