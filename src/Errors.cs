/*
 * .NET exceptions handed to the interpreter as errors, and interpreter errors seen in .NET.
 */
using System;

internal partial class Module1
{
    /// <summary>Hands the exception to the interpreter (SetException) and returns its error number, 90 when none maps.</summary>
    internal static unsafe int ReturnException(sDyalogInterfaces* sdyalog, Exception e)
    {
        int en = MapExceptionToError(e);
        if (en == 0)
            en = 90;
        if (sdyalog != null && sdyalog->SetException != null)
            ((delegate*<void*, tagGCHANDLE*, int, void>)sdyalog->SetException)(sdyalog, SaveObject(e), en);
        return en;
    }
    internal static unsafe void SetRequestException(ThreadMap* map, Exception e) { throw new NotImplementedException(); }
    internal static unsafe void SyncAbortThread(sDyalogInterfaces* sdyalog, ThreadMap* map) { throw new NotImplementedException(); }
    internal static unsafe void InterpreterHadSyserror(sDyalogInterfaces* sdyalog, DyalogSyserrorException e) { throw new NotImplementedException(); }
}

/// <summary>An interpreter error raised in .NET, with the interpreter's stack and source.</summary>
public class DyalogException : Exception
{
    public DyalogException(int err, string msg, string stack, string source, Exception inner) : base(msg, inner) { throw new NotImplementedException(); }
}
