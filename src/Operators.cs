/*
 * Type lists for generics and the operators of .NET types called from the interpreter.
 */
using System;

internal partial class Module1
{
    internal static unsafe Type[] GetTypeArray(tagGCHANDLE** types) { throw new NotImplementedException(); }
    internal static unsafe object CallObjectOperator(sDyalogInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hl, tagGCHANDLE* hr, char* name, int fn) { throw new NotImplementedException(); }
}
