/*
 * Overload choice and argument coercion for constructors and methods called from the interpreter.
 */
using System;
using System.Reflection;

internal partial class Module1
{
    internal static unsafe MethodBase FindMatch(sDyalogInterfaces* sdyalog, MethodBase[] methods, LOCALP* args, FindFlags flags, object unused) { throw new NotImplementedException(); }
    internal static unsafe object[] CoerceParameters(sDyalogInterfaces* sdyalog, MethodBase method, LOCALP* args) { throw new NotImplementedException(); }
    internal static unsafe MethodBase GetMethodMatchMethod(NET_FROM_APL* from_apl) { throw new NotImplementedException(); }
    internal static unsafe int _InvokeMethodMatch(sDyalogInterfaces* sdyalog, NET_FROM_APL* from_apl, MethodBase method) { throw new NotImplementedException(); }
}
