/*
 * Overload choice and argument coercion for constructors and methods called from the interpreter.
 *
 * Arguments: the slot's array is the argument list. A member with one parameter takes the whole
 * array as its argument; a member with n other than 1 parameters takes a vector of n items, item i
 * being argument i (a nested vector, or a simple one when all are simple scalars); no array (or
 * an empty vector) is no arguments. Each candidate is scored by what its arguments cost to
 * convert: the type an argument has as it comes costs 0, a widening of an integer 1-4, a base class
 * one per step, an interface 15, other conversions (narrowing, characters to text, typed arrays,
 * implicit operators) 10, object 30. The cheapest wins; on a tie, the one whose parameter types
 * are all more specific.
 * A property in a member list stands for its accessors, so reading and setting are told apart by
 * the number of arguments. Arguments passed by reference come back after the result: the result
 * slot then gets a nested vector of the result (when the member returns one) and the final values
 * of the ref, out and ByRef parameters in order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

internal partial class Module1
{
    private static readonly Type[] IntWidening = { typeof(long), typeof(double), typeof(float), typeof(decimal) };

    /// <summary>
    /// The candidate that fits the arguments at the least cost, or null when none fits. Generic
    /// definitions (not closed yet) and entries nulled by CheckAssemblyAccess are passed over; the
    /// choice is the same for constructors (FindFlags.Constructor) as for methods.
    /// </summary>
    internal static unsafe MethodBase FindMatch(sDyalogInterfaces* sdyalog, MethodBase[] methods, LOCALP* args, FindFlags flags, object unused)
    {
        MethodBase best = null;
        int bestCost = int.MaxValue;
        foreach (MethodBase m in methods)
        {
            if (m == null || m.ContainsGenericParameters)
                continue;
            ParameterInfo[] pi = m.GetParameters();
            if (!ArgsFit(args, pi.Length))
                continue;
            int cost = 0;
            for (int i = 0; i < pi.Length && cost >= 0; i++)
            {
                int c = ArgCost(sdyalog, pi[i], args, pi.Length == 1 ? -1 : i, out object value);
                cost = c < 0 ? -1 : cost + c;
            }
            if (cost >= 0 && (cost < bestCost || cost == bestCost && MoreSpecific(pi, best.GetParameters())))
            {
                best = m;
                bestCost = cost;
            }
        }
        return best;
    }

    /// <summary>The arguments converted to the method's parameter types; out parameters get their type's default.</summary>
    internal static unsafe object[] CoerceParameters(sDyalogInterfaces* sdyalog, MethodBase method, LOCALP* args)
    {
        ParameterInfo[] pi = method.GetParameters();
        if (!ArgsFit(args, pi.Length))
            throw new TargetParameterCountException(method.Name + " takes " + pi.Length + " arguments");
        var parms = new object[pi.Length];
        for (int i = 0; i < pi.Length; i++)
            if (ArgCost(sdyalog, pi[i], args, pi.Length == 1 ? -1 : i, out parms[i]) < 0)
                throw new ArgumentException("Argument " + (i + 1) + " of " + method.Name + " does not fit " + pi[i].ParameterType);
        return parms;
    }

    private static unsafe bool ArgsFit(LOCALP* args, int n)
    {
        Pocket* p = args == null ? null : args->p;
        if (n == 1)
            return p != null;
        if (p == null || p->rank == 1 && p->count == 0)
            return n == 0;
        return p->rank == 1 && p->count == n;
    }

    /// <summary>What the argument costs to pass as the parameter, or -1 when it does not fit; value gets it converted.</summary>
    private static unsafe int ArgCost(sDyalogInterfaces* sdyalog, ParameterInfo pi, LOCALP* args, int el, out object value)
    {
        Type t = pi.ParameterType;
        if (CoerceByReference(sdyalog, t, args, el, out value))
            return 0;
        if (t.IsByRef)
        {
            t = t.GetElementType();
            if (pi.IsOut && !pi.IsIn)
            {
                value = t.IsValueType ? Activator.CreateInstance(t) : null;
                return 0;
            }
        }
        try
        {
            object v = PockToType(sdyalog, args->p, el, null);
            value = v != null && t.IsInstanceOfType(v) ? v : PockToType(sdyalog, args->p, el, t);
            return v == null ? 1 : TypeCost(v.GetType(), t);
        }
        catch (Exception)
        {
            return -1;
        }
    }

    private static int TypeCost(Type from, Type to)
    {
        // An array from the interpreter has no element type of its own, so its object[] form
        // costs the same as a typed array; the more specific one then wins.
        if (from.IsArray && to.IsArray)
            return 1 + (from.GetElementType() == typeof(object) ? 0 : TypeCost(from.GetElementType(), to.GetElementType()));
        if (from == to)
            return 0;
        if (to == typeof(object))
            return 30;
        if (from == typeof(int) && Array.IndexOf(IntWidening, to) >= 0)
            return Array.IndexOf(IntWidening, to) + 1;
        if (to.IsInterface && to.IsAssignableFrom(from))
            return 15;
        int n = 0;
        for (Type b = from; b != null; b = b.BaseType, n++)
            if (b == to)
                return n;
        return 10;
    }

    private static bool MoreSpecific(ParameterInfo[] a, ParameterInfo[] b)
    {
        bool differ = false;
        for (int i = 0; i < a.Length && i < b.Length; i++)
        {
            Type ta = a[i].ParameterType, tb = b[i].ParameterType;
            if (!tb.IsAssignableFrom(ta))
                return false;
            differ |= ta != tb;
        }
        return differ;
    }

    /// <summary>
    /// The member of the call's list that fits its arguments; a property stands for its get and
    /// set accessors.
    /// </summary>
    internal static unsafe MethodBase GetMethodMatchMethod(NET_FROM_APL* from_apl)
    {
        var list = new List<MethodBase>();
        if (GetSavedObject(from_apl->members) is MemberInfo[] members)
            foreach (MemberInfo m in members)
                if (m is MethodBase mb)
                    list.Add(mb);
                else if (m is PropertyInfo p)
                {
                    list.Add(p.GetGetMethod(true));
                    list.Add(p.GetSetMethod(true));
                }
        return FindMatch(null, list.ToArray(), from_apl->args, 0, null);
    }

    /// <summary>
    /// Calls the method (or runs a base constructor) on the call's object, or as a static, and
    /// puts the result into the result slot. With flag 1 the base class's version is called:
    /// ResolveBaseReference finds it below the call's type. A result kept as an object gives a
    /// reference, and the declared interface type, if any, goes to rtype. Returns 0, or the code
    /// ReturnException gives when no member fits or the call fails.
    /// </summary>
    internal static unsafe int _InvokeMethodMatch(sDyalogInterfaces* sdyalog, NET_FROM_APL* from_apl, MethodBase method)
    {
        from_apl->rtype = null;
        try
        {
            if (method == null)
                throw new MissingMethodException("No overload of " + MethodName(from_apl->members) + " takes these arguments");
            object obj = GetSavedObject(from_apl->obj);
            if ((from_apl->flags & 1) != 0)
                ResolveBaseReference(obj, GetSavedType(obj, from_apl->type), ref method);
            object[] parms = CoerceParameters(sdyalog, method, from_apl->args);
            object result = method.Invoke(method.IsStatic ? null : obj, parms);
            var values = new List<IntPtr>();
            if (MethodReturnsValue(method))
            {
                tagGCHANDLE* trslt;
                if ((should_save_as_object(result, (MethodInfo)method, &trslt) & MethodFlags.MF_SAVE_AS_OBJECT) != 0)
                    values.Add((IntPtr)RefPock(SaveObject(result)));
                else
                    values.Add((IntPtr)ObjectToPock(sdyalog, result));
                from_apl->rtype = trslt;
            }
            ParameterInfo[] pi = method.GetParameters();
            for (int i = 0; i < pi.Length; i++)
                if (pi[i].ParameterType.IsByRef || pi[i].ParameterType == typeof(Telsalin.ByRef))
                    values.Add((IntPtr)ObjectToPock(sdyalog, parms[i] is Telsalin.ByRef b ? b.Value : parms[i]));
            if (from_apl->result != null && values.Count == 1)
                from_apl->result->p = (Pocket*)values[0];
            else if (from_apl->result != null && values.Count > 1)
            {
                Pocket* np = Pocket.Make(ELTYPES.APLPNTR, values.Count);
                for (int i = 0; i < values.Count; i++)
                    ((Pocket**)Pocket.Data(np))[i] = (Pocket*)values[i];
                from_apl->result->p = np;
            }
        }
        catch (Exception e)
        {
            return ReturnException(sdyalog, GetInnerException(e));
        }
        return 0;
    }
}
