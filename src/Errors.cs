/*
 * .NET exceptions handed to the interpreter as errors, and interpreter errors seen in .NET.
 * An exception goes to the interpreter as a handle through the SetException service, with the
 * error number the interpreter reports: MapExceptionToError's number where one applies, otherwise
 * NetError. A thread that has a ThreadMap keeps its exception in the map instead.
 */
using System;

internal partial class Module1
{
    /// <summary>The error number for a .NET exception that maps to no interpreter error.</summary>
    internal const int NetError = 90;

    internal static unsafe int ReturnException(sDyalogInterfaces* sdyalog, Exception e)
    {
        int en = MapExceptionToError(e);
        if (en == 0)
            en = NetError;
        if (sdyalog != null && sdyalog->SetException != null)
            ((delegate*<void*, tagGCHANDLE*, int, void>)sdyalog->SetException)(sdyalog, SaveObject(e), en);
        return en;
    }

    /// <summary>Keeps the exception in the map, for the interpreter thread behind it to raise.</summary>
    internal static unsafe void SetRequestException(ThreadMap* map, Exception e)
    {
        map->exception = SaveObject(e);
    }

    /// <summary>Marks the map aborted and has the interpreter abort the thread behind it too.</summary>
    internal static unsafe void SyncAbortThread(sDyalogInterfaces* sdyalog, ThreadMap* map)
    {
        map->aborted = 1;
        if (sdyalog != null && sdyalog->AbortThread != null)
            ((delegate*<void*, ThreadMap*, void>)sdyalog->AbortThread)(sdyalog, map);
    }

    /// <summary>
    /// Records the syserror with the interpreter: its code and a handle to the exception, which
    /// the interpreter later hands to CheckSyserror.
    /// </summary>
    internal static unsafe void InterpreterHadSyserror(sDyalogInterfaces* sdyalog, DyalogSyserrorException e)
    {
        if (sdyalog != null && sdyalog->Syserror != null)
            ((delegate*<void*, int, tagGCHANDLE*, void>)sdyalog->Syserror)(sdyalog, e.code, SaveObject(e));
    }
}

/// <summary>An interpreter error raised in .NET, with the interpreter's stack and source.</summary>
public class DyalogException : DyalogErrorException
{
    private readonly string stack;

    public DyalogException(int err, string msg, string stack, string source, Exception inner) : base(msg, inner)
    {
        en = err;
        this.stack = stack;
        Source = source;
    }

    /// <summary>The interpreter's stack, as given.</summary>
    public override string StackTrace
    {
        get { return stack; }
    }
}
