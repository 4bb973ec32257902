/*
 * .NET delegates made from interpreter functions. A delegate's target is an object of a type
 * emitted once per delegate type into TelsalinDelegateAssembly. Its fields hold a ToDyalog on the
 * interpreter's interface block, the index the call is for (0: outside any instance), the
 * function's name, call flags (0), the result type (as a Type[]) and the weak references; its
 * Invoke method, of the delegate's signature, runs the function through ToDyalog.Call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

internal partial class Module1
{
    /// <summary>The target type emitted for each delegate type.</summary>
    private static readonly Dictionary<Type, Type> DelegateTargets = new Dictionary<Type, Type>();

    /// <summary>The function's name when the array at p is a function reference, else null.</summary>
    internal static unsafe object _IsFunction(long p)
    {
        Pocket* f = (Pocket*)p;
        return f != null && f->eltype == ELTYPES.APLFN ? new string((char*)Pocket.Data(f), 0, (int)f->count) : null;
    }

    /// <summary>A delegate of type t that runs the function referred to in args.</summary>
    internal static unsafe object CreateDelegate(sDyalogInterfaces* sdyalog, Type t, LOCALP* args)
    {
        MethodInfo invoke = t.GetMethod("Invoke");
        Type target;
        lock (DelegateTargets)
            if (!DelegateTargets.TryGetValue(t, out target))
                DelegateTargets[t] = target = EmitDelegateTarget(invoke, DelegateTargets.Count);
        var weaks = new DyalogWeakReferences();
        object o = target.GetConstructors()[0].Invoke(new object[] { (IntPtr)sdyalog, IntPtr.Zero, 0, 0, _IsFunction((long)args->p), new[] { invoke.ReturnType }, weaks });
        weaks.Add(SaveObjectWeak(o));
        return Delegate.CreateDelegate(t, o, "Invoke");
    }

    private static Type EmitDelegateTarget(MethodInfo invoke, int n)
    {
        AssemblyBuilder ab = dynAssembly();
        ModuleBuilder mb = ab.GetDynamicModule("Delegates") ?? ab.DefineDynamicModule("Delegates");
        TypeBuilder tb = mb.DefineType("TelsalinDelegate" + n, TypeAttributes.Public);
        Type[] ft = { typeof(ToDyalog), typeof(int), typeof(string), typeof(int), typeof(object), typeof(object) };
        var fields = new FieldBuilder[ft.Length];
        for (int i = 0; i < ft.Length; i++)
            fields[i] = tb.DefineField("$" + i, ft[i], FieldAttributes.Private);
        _CreateDelegateConstructor(tb, fields);
        Type[] args = Array.ConvertAll(invoke.GetParameters(), p => p.ParameterType);
        ILGenerator IL = tb.DefineMethod("Invoke", MethodAttributes.Public, invoke.ReturnType, args).GetILGenerator();
        IL.Emit(OpCodes.Ldarg_0);
        IL.Emit(OpCodes.Ldfld, fields[0]);
        IL.Emit(OpCodes.Ldarg_0);
        IL.Emit(OpCodes.Ldfld, fields[2]);
        EmitArgumentArray(IL, args, 1);
        foreach (int i in new[] { 1, 3, 4 })
        {
            IL.Emit(OpCodes.Ldarg_0);
            IL.Emit(OpCodes.Ldfld, fields[i]);
        }
        IL.Emit(OpCodes.Castclass, typeof(Type[]));
        IL.Emit(OpCodes.Ldnull);
        IL.Emit(OpCodes.Ldc_I4_0);
        EmitCallAndReturn(IL, invoke.ReturnType);
        return tb.CreateType();
    }
}
