/*
 * Commands for errors: .NET exceptions handed to the interpreter, and interpreter errors in .NET.
 *   maperror h                            the error number the exception behind h maps to (0 none)
 *   cutback h                             1 when that exception is a cutback marker
 *   display h 1                           shows the exception chain in the session (1: with stacks)
 *   dyalogexception 11 'msg' 'stack' 'source' [inner]   an interpreter error as a .NET exception
 *   exception 'msg'                       a .NET exception with that message
 *   syserror 999                          has the bridge raise a syserror (recorded, then thrown)
 *   checksyserror syserr                  reports the recorded syserror (throws when there is one)
 * The services print what they get: `exception EN: Type: message` for each exception handed to
 * the interpreter, kept under the name dmx; `syserror CODE`, kept under syserr; `abort thread ID`.
 */
using System;

internal static unsafe partial class Host
{
    internal static void Init_Errors()
    {
        sd->SetException = (delegate*<void*, tagGCHANDLE*, int, void>)&SetException;
        sd->Syserror = (delegate*<void*, int, tagGCHANDLE*, void>)&Syserror;
        sd->AbortThread = (delegate*<void*, ThreadMap*, void>)&AbortThread;
    }

    internal static void SetException(void* s, tagGCHANDLE* h, int en)
    {
        names["dmx"] = (IntPtr)Ref(h);
        Exception e = (Exception)Module1.GetSavedObject(h);
        Say("exception " + en + ": " + e.GetType().FullName + ": " + e.Message);
    }

    internal static void Syserror(void* s, int code, tagGCHANDLE* h)
    {
        names["syserr"] = (IntPtr)Ref(h);
        Say("syserror " + code);
    }

    internal static void AbortThread(void* s, ThreadMap* map)
    {
        Say("abort thread " + map->threadId);
    }

    private static Exception Exc(string text)
    {
        return (Exception)Module1.GetSavedObject(Handle(text));
    }

    internal static Pocket* Cmd_maperror(string rest)
    {
        return Number(Module1.MapExceptionToError(Exc(rest)));
    }

    internal static Pocket* Cmd_cutback(string rest)
    {
        return Number(Module1.IsCutbackException(Exc(rest)));
    }

    internal static Pocket* Cmd_display(string rest)
    {
        Exception e = Exc(Word(ref rest));
        Module1._DisplayException(sd, e, rest == "" ? 0 : (int)ToDouble(Value(rest), 0));
        return null;
    }

    internal static Pocket* Cmd_dyalogexception(string rest)
    {
        Pocket* args = Value(rest);
        Pocket** items = (Pocket**)Pocket.Data(args);
        tagGCHANDLE* inner = args->count > 4 ? *(tagGCHANDLE**)Pocket.Data(items[4]) : null;
        fixed (char* msg = Text(items[1]), stack = Text(items[2]), source = Text(items[3]))
            return Ref(Module1._CreateDyalogException((int)ToDouble(items[0], 0), msg, stack, source, inner));
    }

    internal static Pocket* Cmd_exception(string rest)
    {
        return Ref(Module1._CreateException(Slot(Value(rest))));
    }

    internal static Pocket* Cmd_syserror(string rest)
    {
        Module1._InSysError(sd, (int)ToDouble(Value(rest), 0));
        return null;
    }

    internal static Pocket* Cmd_checksyserror(string rest)
    {
        Module1.CheckSyserror((DyalogSyserrorException)Exc(rest));
        Say("no syserror");
        return null;
    }
}
