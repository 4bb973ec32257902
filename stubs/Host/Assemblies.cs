/*
 * Commands for referencing assemblies and resolving names.
 *   ac = load System.Xml.dll,System.Windows.Forms.dll   a cache of the listed assemblies
 *   istype ac System.Xml.XmlDocument                     the type of that name, if any
 *   isnamespace ac System.Collections                    1 when it is a namespace
 *   nested type Name                                     a nested type of a type (or: nested null ac Name)
 *   typeorns System.Foo,System.Collections               index of the first type or namespace (full names), or -1
 */
internal static unsafe partial class Host
{
    internal static Pocket* Cmd_load(string rest)
    {
        fixed (char* cp = rest)
            return Ref(Module1._LoadAssemblies(sd, null, null, cp));
    }

    internal static Pocket* Cmd_istype(string rest)
    {
        tagGCHANDLE* ac = Handle(Word(ref rest));
        fixed (char* cp = rest)
            return Ref(Module1.SaveObject(Module1._IsType(ac, cp)));
    }

    internal static Pocket* Cmd_isnamespace(string rest)
    {
        tagGCHANDLE* ac = Handle(Word(ref rest));
        fixed (char* cp = rest)
            return Number(Module1._IsNamespace(sd, ac, cp) ? 1 : 0);
    }

    internal static Pocket* Cmd_nested(string rest)
    {
        tagGCHANDLE* parent = Handle(Word(ref rest));
        tagGCHANDLE* ac = parent == null ? Handle(Word(ref rest)) : null;
        fixed (char* cp = rest)
            return Ref(Module1._GetMyType(sd, parent, ac, cp));
    }

    internal static Pocket* Cmd_typeorns(string rest)
    {
        return Number(Module1._IsTypeOrNamespace(rest));
    }
}
