/*
 * The contract between the interpreter and the bridge: the interface block of interpreter
 * services, the interpreter's arrays (pockets) and the slots, handles and records that the
 * interpreter passes to the bridge's entry points. The native half of the interpreter fills
 * and reads these; here they take the plainest form that the bridge's uses need.
 */
global using sDyalogInterfaces = sTelsalinInterfaces;
global using DyalogInterpreter = Telsalin.TelsalinInterpreter;
global using DyalogWorkspace = global::TelsalinWorkspace;
global using DyalogNamespace = TelsalinNamespace;
global using DyalogDelegateAssembly = TelsalinDelegateAssembly;
global using ToTelsalin = ToDyalog;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// The interpreter services that the bridge calls, as function pointers that the interpreter
/// fills. Each is kept as void* and cast to its signature (given with it) at the call: Mono
/// cannot lay out a struct with function-pointer-typed fields. Text crosses as zero-terminated UTF-16; arrays as pockets. A service that fails returns
/// the interpreter's error number, 0 for success.
/// </summary>
public unsafe struct sTelsalinInterfaces
{
    /// <summary>Shows a line of text from the bridge in the session; source tells where from.</summary>
    /// <remarks>delegate*&lt;void*, int, char*, int, void&gt;</remarks>
    public void* StatusOutput;
    /// <summary>Runs the named function of a class (0: outside any class) for an instance (0: the class) on the argument array; the result, or the error's message, goes into the slot.</summary>
    /// <remarks>delegate*&lt;void*, int, int, char*, Pocket*, Pocket**, int&gt;</remarks>
    public void* CallFunction;
    /// <summary>Loads a workspace image of the given length under a name; returns the index of the named class (0 for none).</summary>
    /// <remarks>delegate*&lt;void*, byte*, int, char*, char*, int&gt;</remarks>
    public void* LoadWorkspace;
    /// <summary>Makes an instance of a class; returns its index, 0 when refused.</summary>
    /// <remarks>delegate*&lt;void*, int, tagGCHANDLE*, int, int&gt;</remarks>
    public void* CreateInstance;
    /// <summary>Reads a field of a class's instance (0: of the class) into the slot, or sets it when value is not null.</summary>
    /// <remarks>delegate*&lt;void*, int, int, char*, Pocket*, Pocket**, int&gt;</remarks>
    public void* AccessField;
    /// <summary>Disposes of an instance of a class.</summary>
    /// <remarks>delegate*&lt;void*, int, int, int&gt;</remarks>
    public void* DisposeInstance;
    /// <summary>Unloads what was loaded for a domain and assembly.</summary>
    /// <remarks>delegate*&lt;void*, char*, char*, int, void&gt;</remarks>
    public void* UnloadDomain;
    /// <summary>Records a system error: its code and a handle to the exception, for CheckSyserror later.</summary>
    /// <remarks>delegate*&lt;void*, int, tagGCHANDLE*, void&gt;</remarks>
    public void* Syserror;
    /// <summary>Aborts the interpreter thread behind the map.</summary>
    /// <remarks>delegate*&lt;void*, ThreadMap*, void&gt;</remarks>
    public void* AbortThread;
    /// <summary>Receives an exception (as a handle) that becomes the interpreter's last .NET error, with the error number reported.</summary>
    /// <remarks>delegate*&lt;void*, tagGCHANDLE*, int, void&gt;</remarks>
    public void* SetException;
    /// <summary>Receives one entry of metadata: kind (a System.Reflection.MemberTypes value), name, owner and signature text.</summary>
    /// <remarks>delegate*&lt;void*, int, char*, char*, char*, void&gt;</remarks>
    public void* ReceiveMetadata;
    /// <summary>The interpreter's own state, for its services.</summary>
    public void* host;
}

/// <summary>Element types of an interpreter array.</summary>
public enum ELTYPES
{
    APLBOOL = 1, APLSINT, APLINTG, APLLONG, APLDOUB, APLDECF, APLPNTR,
    APLWCHAR8, APLWCHAR16, APLWCHAR32, APLREF, APLFN
}

/// <summary>
/// An interpreter array: a header followed by its elements. APLPNTR elements are Pocket*,
/// APLREF elements are tagGCHANDLE*, APLFN holds the function's name as APLWCHAR16 data.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct Pocket
{
    public ELTYPES eltype;
    public int rank;
    public long count;
    public fixed long shape[15];

    /// <summary>Bytes of one element of the type.</summary>
    public static int ElementSize(ELTYPES t)
    {
        switch (t)
        {
            case ELTYPES.APLBOOL: case ELTYPES.APLSINT: case ELTYPES.APLWCHAR8: return 1;
            case ELTYPES.APLINTG: case ELTYPES.APLWCHAR16: case ELTYPES.APLFN: return 2;
            case ELTYPES.APLLONG: case ELTYPES.APLWCHAR32: return 4;
            case ELTYPES.APLDECF: return 16;
            default: return 8;
        }
    }

    /// <summary>A new array of the type and shape, its elements zeroed (null for APLPNTR).</summary>
    public static Pocket* Make(ELTYPES t, params long[] shape)
    {
        long count = 1;
        foreach (long n in shape)
            count *= n;
        long bytes = sizeof(Pocket) + count * ElementSize(t);
        Pocket* p = (Pocket*)Marshal.AllocHGlobal((IntPtr)bytes);
        for (long i = 0; i < bytes; i++)
            ((byte*)p)[i] = 0;
        p->eltype = t;
        p->rank = shape.Length;
        p->count = count;
        for (int i = 0; i < shape.Length; i++)
            p->shape[i] = shape[i];
        return p;
    }

    /// <summary>Numbers in the smallest element type that holds them all.</summary>
    public static Pocket* Numbers(double[] ds, params long[] shape)
    {
        ELTYPES t = ELTYPES.APLBOOL;
        foreach (double d in ds)
        {
            ELTYPES need = d != Math.Floor(d) || d > int.MaxValue || d < int.MinValue || double.IsNaN(d) ? ELTYPES.APLDOUB
                : d == 0 || d == 1 ? ELTYPES.APLBOOL
                : d >= sbyte.MinValue && d <= sbyte.MaxValue ? ELTYPES.APLSINT
                : d >= short.MinValue && d <= short.MaxValue ? ELTYPES.APLINTG : ELTYPES.APLLONG;
            if (need > t)
                t = need;
        }
        Pocket* p = Make(t, shape);
        byte* data = Data(p);
        for (int i = 0; i < ds.Length; i++)
            switch (t)
            {
                case ELTYPES.APLBOOL: data[i] = (byte)ds[i]; break;
                case ELTYPES.APLSINT: ((sbyte*)data)[i] = (sbyte)ds[i]; break;
                case ELTYPES.APLINTG: ((short*)data)[i] = (short)ds[i]; break;
                case ELTYPES.APLLONG: ((int*)data)[i] = (int)ds[i]; break;
                default: ((double*)data)[i] = ds[i]; break;
            }
        return p;
    }

    /// <summary>The address of the array's first element.</summary>
    public static byte* Data(Pocket* p)
    {
        return (byte*)p + sizeof(Pocket);
    }

    /// <summary>The array's shape.</summary>
    public static long[] Shape(Pocket* p)
    {
        long[] shape = new long[p->rank];
        for (int i = 0; i < p->rank; i++)
            shape[i] = p->shape[i];
        return shape;
    }
}

/// <summary>A slot: its first 8 bytes hold a Pocket*.</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct LOCALP
{
    public Pocket* p;
}

/// <summary>An object handle: its first 8 bytes hold a GCHandle.</summary>
[StructLayout(LayoutKind.Sequential, Size = 72)]
public struct tagGCHANDLE
{
    public IntPtr handle;
}

/// <summary>What the interpreter knows of one of its threads that called into .NET.</summary>
public unsafe struct ThreadMap
{
    /// <summary>The thread's native id (GetNativeThreadId).</summary>
    public int threadId;
    /// <summary>1 once SyncAbortThread has aborted it.</summary>
    public int aborted;
    /// <summary>An exception from a call made for the thread (SetRequestException), for it to raise.</summary>
    public tagGCHANDLE* exception;
}

internal enum OTP_FLAGS { OTP_SAVE = 1, OTP_NEW = 2 }

[Flags]
internal enum MethodFlags { MF_SAVE_AS_OBJECT = 1 }

[Flags]
internal enum FindFlags { Constructor = 1 }

internal enum StatusOutputSource { SessionDebug = 4 }

internal enum QUALIFIER { QualNone, QualLength, QualConversion }

public enum ISOLATION { ISOLATION_PROCESS, ISOLATION_ASSEMBLY, ISOLATION_APP, ISOLATION_LOCAL, ISOLATION_DYADIC_MAPPER }

[Flags]
internal enum tagCLSCTX { CLSCTX_INPROC_SERVER = 1, CLSCTX_INPROC_HANDLER = 2, CLSCTX_LOCAL_SERVER = 4, CLSCTX_REMOTE_SERVER = 16 }

/// <summary>
/// A call from the interpreter: the object (null for a static), the type it is called through
/// (may be null), the member list (a MemberInfo[] handle), the argument and result slots, and
/// flags (1: call the base class's version). rtype receives the declared interface type of a
/// result kept as an object, else null.
/// </summary>
public unsafe struct NET_FROM_APL
{
    public tagGCHANDLE* obj;
    public tagGCHANDLE* type;
    public tagGCHANDLE* members;
    public LOCALP* args;
    public LOCALP* result;
    public int flags;
    public tagGCHANDLE* rtype;
}

/// <summary>What the interpreter gives for a workspace exported as an assembly.</summary>
public unsafe struct WORKSPACEINFO
{
    public char* assemblyName;
    public char* file;
    public char* srcFile;
    public char* commandLine;
    public LOCALP* versions;
    public int flags;
    public int save;
    public int debug;
    public int isolation;
}

/// <summary>A field of an exported class.</summary>
public unsafe struct NETFIELDINFO
{
    public char* name;
    public char* type;
    public int flags;
    public Pocket* value;
}

/// <summary>Column names and types asked for a data row type.</summary>
public unsafe struct DATA_HANDLER_INFO
{
    /// <summary>A nested vector of the column names, each a character (APLWCHAR16) vector.</summary>
    public LOCALP* names;
    /// <summary>A reference (APLREF) vector of the column types, in the order of the names.</summary>
    public LOCALP* types;
}

internal struct HINSTANCE__ { }
internal struct HKEY__ { }
internal struct _SECURITY_ATTRIBUTES { public uint nLength; public IntPtr lpSecurityDescriptor; public int bInheritHandle; }
[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct _RTL_CRITICAL_SECTION { }
internal struct _EXCEPTION_POINTERS { public IntPtr ExceptionRecord; public IntPtr ContextRecord; }

/// <summary>The progress state kept at fixed addresses in Module1.</summary>
internal struct Progress { }

namespace Telsalin.Interop
{
    internal unsafe interface ISTelsalinProvider
    {
        sTelsalinInterfaces* get_sdyalog();
    }
}

internal struct _GUID { public uint Data1; public ushort Data2; public ushort Data3; public ulong Data4; }
