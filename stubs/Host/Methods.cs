/*
 * Commands for making objects, naming members and calling methods and properties.
 *   sb = new ac System.Text.StringBuilder 'abc'   an object of the type made with the arguments
 *   r = new t [arguments]                         the same, for a type t (from istype or another command)
 *   member X Name [flags]                         what Name is in X (kind, syntax bits); result: the member list
 *   r = call X Name [arguments]                   calls the member Name of X with the arguments
 *   flags T Name                                  the member flags of T's method Name
 * X is an object, or a type (from istype) for static members. Arguments are one value: a member
 * with one parameter takes it whole; a member with n parameters takes a vector of n items, item i
 * being argument i ('a' 1 2.5 or 3 4); none means no arguments. A property is read with no
 * arguments (or its indices) and set with one more, the value last. When the member has ref, out
 * or ByRef parameters the result is a nested vector: the member's result, then their final values.
 * An argument given by name holds its final array afterwards (a Localp parameter may replace it).
 */
internal static unsafe partial class Host
{
    internal static Pocket* Cmd_new(string rest)
    {
        tagGCHANDLE* ac = Handle(Word(ref rest));
        if (Module1.GetSavedObject(ac) is System.Type)
            return Ref(Module1._Load(sd, null, null, ac, Slot(rest == "" ? null : Value(rest)), null));
        string name = Word(ref rest);
        fixed (char* cp = name)
            return Ref(Module1._Load(sd, ac, cp, null, Slot(rest == "" ? null : Value(rest)), null));
    }

    /// <summary>The object and type of X as the interpreter holds them: a type stands for its statics.</summary>
    private static void Target(string x, out object o, out System.Type t, out tagGCHANDLE* h)
    {
        h = Handle(x);
        o = Module1.GetSavedObject(h);
        t = o as System.Type ?? o.GetType();
        if (o is System.Type)
            o = null;
    }

    internal static Pocket* Cmd_member(string rest)
    {
        Target(Word(ref rest), out object o, out System.Type t, out tagGCHANDLE* h);
        string name = Word(ref rest);
        int syn;
        tagGCHANDLE* lst;
        fixed (char* cp = name)
        {
            int kind = Module1._IsMember(t, o, cp, &syn, &lst, rest == "" ? 0 : int.Parse(rest));
            Say("kind " + kind + " syntax " + syn);
        }
        return Ref(lst);
    }

    internal static Pocket* Cmd_call(string rest)
    {
        Target(Word(ref rest), out object o, out System.Type t, out tagGCHANDLE* h);
        string name = Word(ref rest);
        int syn;
        NET_FROM_APL call = default(NET_FROM_APL);
        fixed (char* cp = name)
            Module1._IsMember(t, o, cp, &syn, &call.members, 0);
        if (o == null)
            call.type = h;
        else
            call.obj = h;
        return Invoke(&call, rest);
    }

    /// <summary>Calls the member list of the call with the arguments; says the error code or the declared type.</summary>
    internal static Pocket* Invoke(NET_FROM_APL* call, string args)
    {
        call->args = Slot(args == "" ? null : Value(args));
        call->result = Slot(null);
        Say("chosen " + Module1.GetMethodMatchMethod(call));
        int rc = Module1._InvokeMethodMatch(sd, call);
        if (names.ContainsKey(args))
            names[args] = (System.IntPtr)call->args->p;
        if (rc != 0)
            Say("error " + rc);
        else if (call->rtype != null)
            Say("declared " + Module1.GetSavedObject(call->rtype));
        return call->result->p;
    }

    internal static Pocket* Cmd_flags(string rest)
    {
        tagGCHANDLE* t = Handle(Word(ref rest));
        fixed (char* cp = rest)
            return Number(Module1._GetMemberFlags(t, cp, (ulong)rest.Length));
    }
}
