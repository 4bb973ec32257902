/*
 * Commands for data row types (the types are references, e.g. from istype on a cache of mscorlib.dll).
 *   t = rowtype Row ('Name' 'Age') (s i)   the row type with these columns of these types, deriving
 *                                          from TelsalinRow, in the session's dynamic assembly
 *   r = rownew t                           an instance of a row type
 *   rowset r Age 42                        sets a property to a number or 'text'
 *   rowget r Age                           the property's value
 *   rowdesc t                              the type's descriptor: its names and types
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using Telsalin.Data;

internal static unsafe partial class Host
{
    /// <summary>The dynamic assembly that holds the row types of the session.</summary>
    private static AssemblyBuilder rows;

    internal static Pocket* Cmd_rowtype(string rest)
    {
        string root = Word(ref rest);
        Pocket* v = Value(rest);
        Pocket* names = ((Pocket**)Pocket.Data(v))[0], types = ((Pocket**)Pocket.Data(v))[1];
        if (names->eltype != ELTYPES.APLPNTR)
            names = Nest(names);
        if (types->eltype == ELTYPES.APLPNTR)
        {
            Pocket* refs = Pocket.Make(ELTYPES.APLREF, types->count);
            for (long i = 0; i < types->count; i++)
                ((long*)Pocket.Data(refs))[i] = *(long*)Pocket.Data(((Pocket**)Pocket.Data(types))[i]);
            types = refs;
        }
        if (rows == null)
            rows = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Rows"), AssemblyBuilderAccess.Run);
        DATA_HANDLER_INFO info;
        info.names = Slot(names);
        info.types = Slot(types);
        return Ref(Module1.SaveObject(Module1.MakeDataType(&info, typeof(TelsalinRow), rows, root, (int)names->count)));
    }

    private static Pocket* Nest(Pocket* p)
    {
        Pocket* r = Pocket.Make(ELTYPES.APLPNTR, 1);
        *(Pocket**)Pocket.Data(r) = p;
        return r;
    }

    internal static Pocket* Cmd_rownew(string rest)
    {
        return Ref(Module1.SaveObject(Activator.CreateInstance((Type)Module1.GetSavedObject(Handle(rest)))));
    }

    internal static Pocket* Cmd_rowset(string rest)
    {
        object row = Module1.GetSavedObject(Handle(Word(ref rest)));
        PropertyInfo pi = row.GetType().GetProperty(Word(ref rest));
        Pocket* v = Value(rest);
        object value = IsNumber(v->eltype) ? Convert.ChangeType(ToDouble(v, 0), pi.PropertyType) : new string((char*)Pocket.Data(v), 0, (int)v->count);
        pi.SetValue(row, value, null);
        return null;
    }

    internal static Pocket* Cmd_rowget(string rest)
    {
        object row = Module1.GetSavedObject(Handle(Word(ref rest)));
        return Ref(Module1.SaveObject(row.GetType().GetProperty(rest).GetValue(row, null)));
    }

    internal static Pocket* Cmd_rowdesc(string rest)
    {
        var row = (TelsalinRow)Activator.CreateInstance((Type)Module1.GetSavedObject(Handle(rest)));
        DyalogRowPropertyDescriptor d = row.MyProperties();
        Pocket* names = Pocket.Make(ELTYPES.APLPNTR, d._prop_names.Length);
        Pocket* types = Pocket.Make(ELTYPES.APLREF, d._prop_types.Length);
        for (int i = 0; i < d._prop_names.Length; i++)
        {
            ((Pocket**)Pocket.Data(names))[i] = Chars(d._prop_names[i], false);
            ((tagGCHANDLE**)Pocket.Data(types))[i] = Module1.SaveObject(d._prop_types[i]);
        }
        Pocket* r = Pocket.Make(ELTYPES.APLPNTR, 2);
        ((Pocket**)Pocket.Data(r))[0] = names;
        ((Pocket**)Pocket.Data(r))[1] = types;
        return r;
    }
}
