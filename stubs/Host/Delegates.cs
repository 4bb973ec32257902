/*
 * Commands for delegates made from the engine's functions (the functions are listed in Engine.cs).
 *   d = delegate ac System.Comparison`1[System.String] cmplen   a delegate of that type running the function
 *                                  (a value instead of a function name, e.g. 'cmplen' or 5, is refused)
 *   target d                       the type of the delegate's target
 *   sort d 'ccc' 'a' 'bb'          List<string>.Sort with the delegate (a Comparison<string>)
 *   select d 1 2 3                 Enumerable.Select of the numbers with the delegate (a Func<int,int>)
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static unsafe partial class Host
{
    internal static Pocket* Cmd_delegate(string rest)
    {
        tagGCHANDLE* ac = Handle(Word(ref rest));
        string type = Word(ref rest);
        Pocket* f;
        if (char.IsLetter(rest[0]) && !names.ContainsKey(rest))
        {
            f = Chars(rest, false);
            f->eltype = ELTYPES.APLFN;
        }
        else
            f = Value(rest);
        fixed (char* t = type)
            return Ref(Module1._Load(sd, ac, t, null, Slot(f), null));
    }

    internal static Pocket* Cmd_target(string rest)
    {
        return Ref(Module1.SaveObject(((Delegate)Module1.GetSavedObject(Handle(rest))).Target.GetType()));
    }

    internal static Pocket* Cmd_sort(string rest)
    {
        var d = (Comparison<string>)Module1.GetSavedObject(Handle(Word(ref rest)));
        Pocket* v = Value(rest);
        var list = new List<string>();
        for (long i = 0; i < v->count; i++)
            list.Add(Text(((Pocket**)Pocket.Data(v))[i]));
        list.Sort(d);
        var items = new IntPtr[list.Count];
        for (int i = 0; i < items.Length; i++)
            items[i] = (IntPtr)Chars(list[i], false);
        return Nested(items);
    }

    internal static Pocket* Cmd_select(string rest)
    {
        var d = (Func<int, int>)Module1.GetSavedObject(Handle(Word(ref rest)));
        Pocket* v = Value(rest);
        var ns = new int[v->count];
        for (int i = 0; i < ns.Length; i++)
            ns[i] = (int)ToDouble(v, i);
        return Numbers(ns.Select(d).Select(n => (double)n).ToArray());
    }
}
