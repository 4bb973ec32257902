/*
 * The engine side of an exported assembly: loading the engine and its workspace, and the calls
 * an exported class makes into it.
 */
using System;
using System.Reflection;
using Telsalin;

public unsafe partial class ToDyalog
{
    public object Call(string fn, object[] args, int idx, int flags, Type[] types, object[] byref, bool isStatic) { throw new NotImplementedException(); }
    public void Load(byte[] ws, Assembly ass, Type type, string name, string WS, DyalogInterpreter Interpreter) { throw new NotImplementedException(); }
    public int InstanceDispose(int idx, int callingDispose, int disposed) { throw new NotImplementedException(); }
}

internal partial class Module1
{
    internal static unsafe HINSTANCE__* LoadCachedLibrary(ISOLATION isolation, int debug, Assembly ass, string path, DyalogInterpreter interpreter, ref string err) { throw new NotImplementedException(); }
    internal static unsafe void* AllocAndInitSDyalogForDLL(HINSTANCE__* hDll, DyalogInterpreter interpreter) { throw new NotImplementedException(); }
    internal static unsafe int SyncCreateInstance(sDyalogInterfaces* sdyalog, int idx_class, tagGCHANDLE* weak, int flags) { throw new NotImplementedException(); }
    internal static unsafe object SyncAccessField(sDyalogInterfaces* sdyalog, int idx, int idx_class, string name, object value, Type t) { throw new NotImplementedException(); }
    internal static unsafe void SyncUnloadDomain(sDyalogInterfaces* sdyalog, char* domainName, char* asmName, int domainId) { throw new NotImplementedException(); }
    internal static unsafe void LoadDataWorkspace(sDyalogInterfaces* sdyalog, byte[] image, string name) { throw new NotImplementedException(); }
    internal static unsafe tagGCHANDLE* SaveObjectWeak(object o) { return DoSaveObject(o, System.Runtime.InteropServices.GCHandleType.Weak); }
}

public class DyalogCreateInstanceException : Exception
{
    public DyalogCreateInstanceException(string msg) : base(msg) { }
}

public class DyalogInitFieldException : Exception
{
    public DyalogInitFieldException(string msg, Exception inner) : base(msg, inner) { }
}
