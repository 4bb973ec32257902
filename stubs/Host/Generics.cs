/*
 * Commands for enumerators, generics, operators, enums and grades of .NET objects. A result
 * code other than 0 is printed as `error N`.
 *   e = enumerator obj           an enumerator over an enumerable object (none for others)
 *   next e                       the enumerator's next element (no result at the end)
 *   all e                        the enumerator's remaining elements
 *   t = construct g (t1 t2 ...)  the generic type g closed over the types t1 t2 ...
 *   f = close m (t1 ...)         the generic methods of the member list m closed over the types
 *   r = invoke X f [arguments]   calls the member list f on X (an object, or a type for statics)
 *   op op_Addition a b           the operator on a and b (references; one may be an array)
 *   boolop op_LessThan a b       the same for an operator giving a boolean
 *   addenum a b                  two values of one enum type or-ed together
 *   grade v                      the indices (from 0) that order a vector of references
 */
using System;
using System.Runtime.InteropServices;

internal static unsafe partial class Host
{
    internal static Pocket* Cmd_enumerator(string rest)
    {
        return Ref(Module1._EnumeratorCreate(Handle(rest)));
    }

    internal static Pocket* Cmd_next(string rest)
    {
        LOCALP* lp = Slot(null);
        return Code(Module1._EnumeratorGetNext(sd, Handle(rest), lp), lp);
    }

    internal static Pocket* Cmd_all(string rest)
    {
        int err;
        Array a = Module1._EnumeratorGetAll(sd, Handle(rest), &err);
        return Code(err, Slot(err == 0 ? Module1.ObjectToPock(sd, a) : null));
    }

    /// <summary>The handles in a reference or vector of references, ending with a null handle.</summary>
    private static tagGCHANDLE** Handles(string text)
    {
        Pocket* p = Value(text);
        var hs = (tagGCHANDLE**)Marshal.AllocHGlobal((int)(p->count + 1) * sizeof(IntPtr));
        for (long i = 0; i < p->count; i++)
            hs[i] = p->eltype == ELTYPES.APLREF ? ((tagGCHANDLE**)Pocket.Data(p))[i] : *(tagGCHANDLE**)Pocket.Data(((Pocket**)Pocket.Data(p))[i]);
        hs[p->count] = null;
        return hs;
    }

    internal static Pocket* Cmd_construct(string rest)
    {
        tagGCHANDLE* g = Handle(Word(ref rest));
        return Ref(Module1._ConstructType(sd, g, Handles(rest)));
    }

    internal static Pocket* Cmd_close(string rest)
    {
        tagGCHANDLE* m = Handle(Word(ref rest));
        tagGCHANDLE* r = null;
        int rc = Module1._MakeGenericFunction(sd, m, Handles(rest), &r);
        return Code(rc, Slot(Ref(r)));
    }

    internal static Pocket* Cmd_invoke(string rest)
    {
        Target(Word(ref rest), out object o, out Type t, out tagGCHANDLE* h);
        NET_FROM_APL call = default(NET_FROM_APL);
        call.members = Handle(Word(ref rest));
        if (o == null)
            call.type = h;
        else
            call.obj = h;
        return Invoke(&call, rest);
    }

    /// <summary>The operands: references give handles, another value goes into the argument slot.</summary>
    private static LOCALP* Operands(string rest, out tagGCHANDLE* hl, out tagGCHANDLE* hr)
    {
        LOCALP* args = Slot(null);
        Pocket* l = Value(Word(ref rest)), r = Value(rest);
        hl = l->eltype == ELTYPES.APLREF ? *(tagGCHANDLE**)Pocket.Data(l) : null;
        hr = r->eltype == ELTYPES.APLREF ? *(tagGCHANDLE**)Pocket.Data(r) : null;
        args->p = hl == null ? l : hr == null ? r : null;
        return args;
    }

    internal static Pocket* Cmd_op(string rest)
    {
        string name = Word(ref rest);
        LOCALP* args = Operands(rest, out tagGCHANDLE* hl, out tagGCHANDLE* hr), lp = Slot(null);
        fixed (char* cp = name)
            return Code(Module1.RunBinaryOperator(sd, args, hl, hr, lp, cp, 0), lp);
    }

    internal static Pocket* Cmd_boolop(string rest)
    {
        string name = Word(ref rest);
        LOCALP* args = Operands(rest, out tagGCHANDLE* hl, out tagGCHANDLE* hr), lp = Slot(null);
        fixed (char* cp = name)
            return Code(Module1.RunBoolOperator(sd, args, hl, hr, lp, cp, 0), lp);
    }

    internal static Pocket* Cmd_addenum(string rest)
    {
        LOCALP* args = Operands(rest, out tagGCHANDLE* hl, out tagGCHANDLE* hr), lp = Slot(null);
        if (Module1.AddEnum(sd, args, hl, hr, lp) == 0)
            Say("not two values of one enum type");
        return lp->p;
    }

    internal static Pocket* Cmd_grade(string rest)
    {
        LOCALP* lp = Slot(null);
        return Code(Module1._GradeObjects(sd, Slot(Value(rest)), lp), lp);
    }
}
