/*
 * .NET delegates made from interpreter functions.
 */
using System;

internal partial class Module1
{
    internal static object _IsFunction(long p) { throw new NotImplementedException(); }
    internal static unsafe object CreateDelegate(sDyalogInterfaces* sdyalog, Type t, LOCALP* args) { throw new NotImplementedException(); }
}
