/*
 * Commands for fields, read and set as the interpreter does: the member list for the name comes
 * from _IsMember and goes to _GetField or _SetField.
 *   getfield x Name          the value of the field Name of the object x refers to (a static field
 *                            when x refers to a type)
 *   setfield x Name value    sets that field from the value; a failure prints `error N`
 */
using System;

internal static unsafe partial class Host
{
    /// <summary>The member list that _IsMember saves for the field; obj becomes null for a type.</summary>
    private static tagGCHANDLE* FieldList(ref string rest, out tagGCHANDLE* obj)
    {
        obj = Handle(Word(ref rest));
        object o = Module1.GetSavedObject(obj);
        Type t = o as Type ?? o.GetType();
        if (o is Type)
            obj = null;
        int syn;
        tagGCHANDLE* lst;
        fixed (char* cp = Word(ref rest))
            if (Module1._IsMember(t, o is Type ? null : o, cp, &syn, &lst, 0) != 1)
                throw new MissingFieldException(t.FullName, new string(cp));
        return lst;
    }

    internal static Pocket* Cmd_getfield(string rest)
    {
        tagGCHANDLE* lst = FieldList(ref rest, out tagGCHANDLE* obj);
        LOCALP* lp = Slot(null);
        return Code(Module1._GetField(sd, obj, lst, lp, null), lp);
    }

    internal static Pocket* Cmd_setfield(string rest)
    {
        tagGCHANDLE* lst = FieldList(ref rest, out tagGCHANDLE* obj);
        return Code(Module1._SetField(sd, obj, lst, Slot(Value(rest)), null), Slot(null));
    }
}
