/*
 * Type lists for generics and the operators of .NET types called from the interpreter: an
 * operator is the public static method of its name (op_Addition, op_LessThan ...) declared on
 * the left operand's type or, failing that, on the right one's, whose two parameters take the
 * operands. The grade of an array of .NET objects orders its indices through the type's
 * op_LessThan and op_GreaterThan (Telsalin.RefComparer).
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Telsalin;

internal partial class Module1
{
    /// <summary>The types behind a list of type handles that ends at a null handle.</summary>
    internal static unsafe Type[] GetTypeArray(tagGCHANDLE** types)
    {
        var tt = new List<Type>();
        for (; *types != null; types++)
            tt.Add((Type)GetSavedObject(*types));
        return tt.ToArray();
    }

    /// <summary>
    /// Calls the operator method name on the objects behind hl and hr. An operand whose handle is
    /// null is the array in args, converted to the operator's parameter type. fn, the
    /// interpreter's primitive, is not needed: name says which operator. Returns the operator's
    /// result, or null when neither operand's type has an operator that takes both operands.
    /// </summary>
    internal static unsafe object CallObjectOperator(sDyalogInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hl, tagGCHANDLE* hr, char* name, int fn)
    {
        object[] ops = { GetSavedObject(hl), GetSavedObject(hr) };
        bool[] given = { hl != null, hr != null };
        string nm = new string(name);
        foreach (object o in ops)
        {
            if (o == null)
                continue;
            foreach (MethodInfo mi in o.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy))
            {
                ParameterInfo[] pi = mi.GetParameters();
                if (mi.Name != nm || pi.Length != 2)
                    continue;
                var parms = new object[2];
                int i;
                for (i = 0; i < 2; i++)
                {
                    Type pt = pi[i].ParameterType;
                    if (given[i] && pt.IsInstanceOfType(ops[i]))
                        parms[i] = ops[i];
                    else if (given[i] || args == null)
                        break;
                    else try
                    {
                        parms[i] = PockToType(sdyalog, args->p, -1, pt);
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
                if (i < 2)
                    continue;
                try
                {
                    return mi.Invoke(null, parms);
                }
                catch (TargetInvocationException e)
                {
                    throw GetInnerException(e);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The grade of the vector of .NET objects in args: their indices (from 0) into rslt, ordered
    /// by the objects' type's op_LessThan and op_GreaterThan; equal objects keep their order.
    /// Returns 0, 11 when the type has no such operators, or the code ReturnException gives for a
    /// thrown exception.
    /// </summary>
    internal static unsafe int _GradeObjects(sDyalogInterfaces* sdyalog, LOCALP* args, LOCALP* rslt)
    {
        try
        {
            Pocket* p = args->p;
            var refs = new object[p->count];
            var idx = new int[p->count];
            for (int i = 0; i < refs.Length; i++)
            {
                refs[i] = PockToType(sdyalog, p, i, null);
                idx[i] = i;
            }
            if (refs.Length > 1)
            {
                Type t = refs[0].GetType();
                MethodInfo lt = t.GetMethod("op_LessThan", new[] { t, t });
                MethodInfo gt = t.GetMethod("op_GreaterThan", new[] { t, t });
                if (lt == null || gt == null)
                    return 11;
                Array.Sort(idx, new RefComparer(refs, lt, gt));
            }
            *(long*)rslt = (long)ObjectToPock(sdyalog, idx);
            return 0;
        }
        catch (Exception e)
        {
            return ReturnException(sdyalog, GetInnerException(e));
        }
    }
}
