/*
 * Commands for object text, identity, handle lifetime and threads.
 *   tostring h          the text of the object behind h
 *   same h1 h2          1 when both handles hold the very same object
 *   delete h            lets the handle go
 *   allocated h         1 while the handle holds an object
 *   objects             references to the objects behind the live handles
 *   compact             a full garbage collection
 *   threadid            the native id of the calling thread
 */
internal static unsafe partial class Host
{
    internal static Pocket* Cmd_tostring(string rest)
    {
        LOCALP* lp = Slot(null);
        Module1._doToString(sd, Handle(rest), null, lp);
        return lp->p;
    }

    internal static Pocket* Cmd_same(string rest)
    {
        tagGCHANDLE* h1 = Handle(Word(ref rest));
        return Number(Module1._SameReference(h1, Handle(rest)));
    }

    internal static Pocket* Cmd_delete(string rest)
    {
        Module1.DeleteSavedObject(Handle(rest));
        return null;
    }

    internal static Pocket* Cmd_allocated(string rest)
    {
        return Number(Module1.IsAllocated(Handle(rest)));
    }

    internal static Pocket* Cmd_objects(string rest)
    {
        LOCALP* lp = Slot(null);
        Module1._DumpObjectsToPocket(sd, lp);
        return lp->p;
    }

    internal static Pocket* Cmd_compact(string rest)
    {
        return Number(Module1._Compact());
    }

    internal static Pocket* Cmd_threadid(string rest)
    {
        return Number(Module1.GetNativeThreadId());
    }
}
