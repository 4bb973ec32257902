/*
 * The exporter's missing half: a workspace exported as a .NET assembly.
 */
using System;
using System.Collections;
using System.Reflection.Emit;

partial class TelsalinWorkspace
{
    internal unsafe TelsalinWorkspace(sDyalogInterfaces* sdyalog, WORKSPACEINFO* info, long ptrs) { throw new NotImplementedException(); }
}

partial class TelsalinNamespace
{
    public unsafe void EmitFunctionOverloads(Hashtable dict, char* name, LOCALP* info) { throw new NotImplementedException(); }
    public unsafe void EmitField(Hashtable dict, NETFIELDINFO* fld) { throw new NotImplementedException(); }
    public unsafe void EmitEvent(Hashtable dict, LOCALP* evt) { throw new NotImplementedException(); }
    public unsafe Type GetActiveType(Hashtable dict, Pocket* p, ulong flags, Type tDefault, char* desc, int level) { throw new NotImplementedException(); }
}

internal partial class Module1
{
    internal static unsafe AssemblyCache bfe(tagGCHANDLE* hac, AssemblyBuilder ab, uint flags) { throw new NotImplementedException(); }
    internal static int SelectBridge(int bits, int variant, int flags) { throw new NotImplementedException(); }
    internal static char[] BridgeFileName(int bits, int variant, int flags) { throw new NotImplementedException(); }
    internal static ConstructorBuilder TypeBuilder_DefineConstructor(TypeBuilder tb, Type[] parms) { throw new NotImplementedException(); }
}
