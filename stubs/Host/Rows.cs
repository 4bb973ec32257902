/*
 * Commands for data row types (the types are references, e.g. from istype on a cache of mscorlib.dll).
 *   t = rowtype Row ('Name' 'Age') (s i)   the row type with these columns of these types, deriving
 *                                          from TelsalinRow, in the session's dynamic assembly
 * Instances are made, their properties read and set, and their descriptors read with the commands
 * of the object and field commands: r = new t, call r Age 42, call r Age, d = call r MyProperties,
 * getfield d _prop_names.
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
            names = Nested((IntPtr)names);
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
}
