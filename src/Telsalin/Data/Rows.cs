/*
 * Row types for data binding: the descriptor of a row type's columns and the base of every row.
 */
using System;
using System.Reflection.Emit;

internal partial class Module1
{
    internal static unsafe void GetPropsFromNames(DATA_HANDLER_INFO* info, ref string[] names, ref Type[] types, int nprops) { throw new NotImplementedException(); }
}

namespace Telsalin.Data
{
    public class DyalogRowPropertyDescriptor
    {
        public string[] _prop_names;
        public Type[] _prop_types;
        public DyalogRowPropertyDescriptor() { }
    }
}
