/*
 * Commands for name completion.
 *   sense ac System.Co [ns1,ns2]       completions of the text over the cache ac, tried under each
 *                                      of the comma-separated namespaces (none by default)
 *   members obj type classes [App]     the names of the members of the object and/or type (each a
 *                                      reference or null) that start with the pattern; classes adds
 *                                      8 methods, 4 fields and properties, 256 events, and its sign
 *                                      bit (-2147483648) instance members without an object
 */
internal static unsafe partial class Host
{
    internal static Pocket* Cmd_sense(string rest)
    {
        tagGCHANDLE* ac = Handle(Word(ref rest));
        string text = Word(ref rest);
        LOCALP* lp = Slot(null);
        fixed (char* quns = rest)
        fixed (char* cp = text)
            Say(Module1._SenseSearch(sd, ac, lp, quns, cp) + " found");
        return lp->p;
    }

    internal static Pocket* Cmd_members(string rest)
    {
        tagGCHANDLE* obj = Handle(Word(ref rest));
        tagGCHANDLE* type = Handle(Word(ref rest));
        int classes = int.Parse(Word(ref rest));
        LOCALP* lp = Slot(null);
        fixed (char* cp = rest)
            Module1._GetMembers(sd, obj, type, lp, classes, 0, cp);
        return lp->p;
    }
}
