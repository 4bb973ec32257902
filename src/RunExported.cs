/*
 * The engine side of an exported assembly: loading the engine and its workspace, and the calls
 * an exported class makes into it.
 *
 * The engine is a managed assembly (the interpreter stand-in, TelsalinHost.exe) named by the
 * appSettings key "TelsalinEngine" or, failing that, the environment variable TELSALIN_ENGINE.
 * Its static method Host.Engine(IntPtr) fills an interface block with its services.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Threading;
using Telsalin;

public unsafe partial class ToDyalog
{
    /// <summary>
    /// Runs the interpreter function fn of this class on args: for the instance idx, or for the
    /// class when isStatic. types[0], when given, is the type the result is converted to. An
    /// interpreter error becomes a DyalogException. flags and byref are not used.
    /// </summary>
    public object Call(string fn, object[] args, int idx, int flags, Type[] types, object[] byref, bool isStatic)
    {
        Pocket* r = null;
        Pocket* a = args == null ? null : Module1.ObjectToPock(sdyalog, args, OTP_FLAGS.OTP_NEW, 0);
        int err;
        fixed (char* cp = fn)
            err = ((delegate*<void*, int, int, char*, Pocket*, Pocket**, int>)sdyalog->CallFunction)(sdyalog, idx_class, isStatic ? 0 : idx, cp, a, &r);
        if (err != 0)
            throw new DyalogException(err, r == null ? "" : Module1.PockToString((long)r), "", fn, null);
        object res = Module1.PockToType(sdyalog, r, -1, types == null ? null : types[0]);
        GC.KeepAlive(this);
        return res;
    }

    /// <summary>Loads the workspace image into the engine under WS and takes the index of class name.</summary>
    public void Load(byte[] ws, Assembly ass, Type type, string name, string WS, DyalogInterpreter Interpreter)
    {
        fixed (byte* b = ws)
        fixed (char* w = WS, n = name)
            idx_class = ((delegate*<void*, byte*, int, char*, char*, int>)sdyalog->LoadWorkspace)(sdyalog, b, ws.Length, w, n);
        GC.KeepAlive(this);
    }

    /// <summary>Disposes of the instance in the engine unless that was done already.</summary>
    public int InstanceDispose(int idx, int callingDispose, int disposed)
    {
        if (disposed != 0 || sdyalog == null)
            return 0;
        int r = ((delegate*<void*, int, int, int>)sdyalog->DisposeInstance)(sdyalog, idx_class, idx);
        Interlocked.Increment(ref DisposeCount);
        GC.KeepAlive(this);
        return r;
    }
}

internal partial class Module1
{
    /// <summary>Engine handles: one per exported assembly for ISOLATION_ASSEMBLY, else one per mode.</summary>
    private static readonly Dictionary<object, IntPtr> Engines = new Dictionary<object, IntPtr>();

    internal static unsafe HINSTANCE__* LoadCachedLibrary(ISOLATION isolation, int debug, Assembly ass, string path, DyalogInterpreter interpreter, ref string err)
    {
        object key = isolation == ISOLATION.ISOLATION_ASSEMBLY ? ass : (object)isolation;
        lock (Engines)
        {
            if (Engines.TryGetValue(key, out IntPtr h) && GetSavedObject((tagGCHANDLE*)h) != null)
                return (HINSTANCE__*)h;
            string engine = ConfigurationSettings.AppSettings["TelsalinEngine"] ?? Environment.GetEnvironmentVariable("TELSALIN_ENGINE");
            if (string.IsNullOrEmpty(engine))
            {
                err = "No engine given (appSettings key TelsalinEngine or environment variable TELSALIN_ENGINE).";
                return null;
            }
            HINSTANCE__* hlib;
            fixed (char* cp = engine)
                hlib = LoadLibraryW(cp);
            if (hlib == null)
                err = "The engine " + engine + " could not be loaded.";
            else
                Engines[key] = (IntPtr)hlib;
            return hlib;
        }
    }

    /// <summary>A new interface block (from the process heap) that the engine fills.</summary>
    internal static unsafe void* AllocAndInitSDyalogForDLL(HINSTANCE__* hDll, DyalogInterpreter interpreter)
    {
        var engine = (Assembly)GetSavedObject((tagGCHANDLE*)hDll);
        void* sd = ProcessAlloc((ulong)sizeof(sDyalogInterfaces));
        engine.GetType("Host").GetMethod("Engine", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { (IntPtr)sd });
        return sd;
    }

    internal static unsafe int SyncCreateInstance(sDyalogInterfaces* sdyalog, int idx_class, tagGCHANDLE* weak, int flags)
    {
        return ((delegate*<void*, int, tagGCHANDLE*, int, int>)sdyalog->CreateInstance)(sdyalog, idx_class, weak, flags);
    }

    /// <summary>Reads the field (value null) as type t, or sets it; an interpreter error throws.</summary>
    internal static unsafe object SyncAccessField(sDyalogInterfaces* sdyalog, int idx, int idx_class, string name, object value, Type t)
    {
        Pocket* r = null;
        Pocket* v = value == null ? null : ObjectToPock(sdyalog, value, OTP_FLAGS.OTP_NEW, 0);
        int err;
        fixed (char* cp = name)
            err = ((delegate*<void*, int, int, char*, Pocket*, Pocket**, int>)sdyalog->AccessField)(sdyalog, idx_class, idx, cp, v, &r);
        if (err != 0)
            throw new DyalogException(err, r == null ? "" : PockToString((long)r), "", name, null);
        return value == null ? PockToType(sdyalog, r, -1, t) : null;
    }

    internal static unsafe void SyncUnloadDomain(sDyalogInterfaces* sdyalog, char* domainName, char* asmName, int domainId)
    {
        ((delegate*<void*, char*, char*, int, void>)sdyalog->UnloadDomain)(sdyalog, domainName, asmName, domainId);
    }

    internal static unsafe void LoadDataWorkspace(sDyalogInterfaces* sdyalog, byte[] image, string name)
    {
        fixed (byte* b = image)
        fixed (char* n = name)
            ((delegate*<void*, byte*, int, char*, char*, int>)sdyalog->LoadWorkspace)(sdyalog, b, image.Length, n, null);
    }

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
