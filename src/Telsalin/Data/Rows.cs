/*
 * Row types for data binding: the column names and types asked for a row type, the descriptor
 * of a row type's columns and the base of every row.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

internal partial class Module1
{
    /// <summary>
    /// Reads the first nprops column names (character vectors in a nested vector) and types
    /// (handles in a reference vector) of info into two new parallel arrays.
    /// </summary>
    internal static unsafe void GetPropsFromNames(DATA_HANDLER_INFO* info, ref string[] names, ref Type[] types, int nprops)
    {
        names = new string[nprops];
        types = new Type[nprops];
        Pocket** np = (Pocket**)Pocket.Data(info->names->p);
        tagGCHANDLE** tp = (tagGCHANDLE**)Pocket.Data(info->types->p);
        for (int i = 0; i < nprops; i++)
        {
            names[i] = PockToString((long)np[i]);
            types[i] = GetSavedType(null, tp[i]);
        }
    }

    /// <summary>
    /// The types of all of the assembly's modules, as GetTypes gives them on .NET Framework; on
    /// Mono, GetTypes of a dynamic assembly gives only its first module's.
    /// </summary>
    internal static Type[] ModuleTypes(Assembly assembly)
    {
        var all = new List<Type>();
        foreach (Module m in assembly.GetModules())
            all.AddRange(m.GetTypes());
        return all.ToArray();
    }
}

namespace Telsalin.Data
{
    public class DyalogRowPropertyDescriptor
    {
        public string[] _prop_names;
        public Type[] _prop_types;
        public DyalogRowPropertyDescriptor() { }
    }

    /// <summary>
    /// The base of the row types that MakeDataType makes: each generated type overrides
    /// MyProperties, and its property col reads and writes the row's value col through GetItem
    /// and SetItem.
    /// </summary>
    public class TelsalinRow
    {
        private static readonly DyalogRowPropertyDescriptor none = new DyalogRowPropertyDescriptor { _prop_names = new string[0], _prop_types = new Type[0] };
        private object[] values;

        public TelsalinRow() { }

        /// <summary>The row's column names and types; the base type has none.</summary>
        public virtual DyalogRowPropertyDescriptor MyProperties() { return none; }

        /// <summary>The value of column col; a column never set gives the default of its type.</summary>
        protected object GetItem(int col, string name, Type type)
        {
            object v = values == null ? null : values[col];
            return v == null && type.IsValueType ? Activator.CreateInstance(type) : v;
        }

        protected void SetItem(int col, string name, object value)
        {
            if (values == null)
                values = new object[MyProperties()._prop_names.Length];
            values[col] = value;
        }
    }
}
