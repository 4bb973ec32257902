/*
 * The conversion layer: .NET values into interpreter arrays (pockets) and back. Numbers go into
 * the smallest element type that holds them, text into 16-bit characters, arrays keep their
 * rank and shape, and arrays of other objects become nested arrays. What has no array form is
 * kept as a reference to the object (an APLREF scalar holding a handle); .NET null is a
 * reference with no handle. Going back, the value is converted to the type asked for, with
 * range checks, or as it comes when no type is given.
 */
using System;
using System.Collections.Generic;

internal partial class Module1
{
    internal static unsafe Pocket* ObjectToPock(sDyalogInterfaces* sdyalog, object obj, OTP_FLAGS otp_flags, uint gchandle_flags)
    {
        switch (obj)
        {
            case null:
                return RefPock(null);
            case string s:
                return StringToPock(sdyalog, s);
            case char c:
                Pocket* cp = Pocket.Make(ELTYPES.APLWCHAR16);
                *(char*)Pocket.Data(cp) = c;
                return cp;
            case bool b:
                return Pocket.Numbers(new double[] { b ? 1 : 0 });
            case decimal m:
                Pocket* dp = Pocket.Make(ELTYPES.APLDECF);
                *(unaligned_BID_UINT128*)Pocket.Data(dp) = new Dec128(m).value;
                return dp;
            case Array a:
                return ArrayToPock(sdyalog, a, otp_flags, gchandle_flags);
        }
        if (IsNumber(obj.GetType()))
        {
            if (!(obj is float || obj is double) && !IsExactDouble(obj))
                return ObjectToPock(sdyalog, Convert.ToDecimal(obj), otp_flags, gchandle_flags);
            return Pocket.Numbers(new[] { Convert.ToDouble(obj) });
        }
        return RefPock(DoSaveObject(obj, gchandle_flags == 0 ? System.Runtime.InteropServices.GCHandleType.Normal : (System.Runtime.InteropServices.GCHandleType)gchandle_flags));
    }

    private static bool IsNumber(Type t)
    {
        return t.IsPrimitive && t != typeof(bool) && t != typeof(char) && t != typeof(IntPtr) && t != typeof(UIntPtr);
    }

    /// <summary>Integers beyond 2^53 lose digits as doubles; they go as decimals instead.</summary>
    private static bool IsExactDouble(object o)
    {
        if (o is ulong u)
            return u <= (1UL << 53);
        long l = Convert.ToInt64(o);
        return l >= -(1L << 53) && l <= (1L << 53);
    }

    private static unsafe Pocket* RefPock(tagGCHANDLE* h)
    {
        Pocket* p = Pocket.Make(ELTYPES.APLREF);
        *(tagGCHANDLE**)Pocket.Data(p) = h;
        return p;
    }

    /// <summary>An array keeps its shape: numbers (decimals when doubles would lose digits) and characters simple, anything else nested.</summary>
    private static unsafe Pocket* ArrayToPock(sDyalogInterfaces* sdyalog, Array a, OTP_FLAGS otp_flags, uint gchandle_flags)
    {
        var shape = new long[a.Rank];
        for (int i = 0; i < a.Rank; i++)
            shape[i] = a.GetLength(i);
        Type et = a.GetType().GetElementType();
        int n = 0;
        if (et == typeof(char))
        {
            Pocket* cp = Pocket.Make(ELTYPES.APLWCHAR16, shape);
            foreach (char c in a)
                ((char*)Pocket.Data(cp))[n++] = c;
            return cp;
        }
        bool big = et == typeof(decimal);
        if (et == typeof(long) || et == typeof(ulong))
            foreach (object o in a)
                big |= !IsExactDouble(o);
        if (big)
        {
            Pocket* dp = Pocket.Make(ELTYPES.APLDECF, shape);
            foreach (object o in a)
                ((unaligned_BID_UINT128*)Pocket.Data(dp))[n++] = new Dec128(Convert.ToDecimal(o)).value;
            return dp;
        }
        if (et == typeof(bool) || IsNumber(et))
        {
            var ds = new double[a.Length];
            foreach (object o in a)
                ds[n++] = Convert.ToDouble(o);
            return Pocket.Numbers(ds, shape);
        }
        Pocket* p = Pocket.Make(ELTYPES.APLPNTR, shape);
        foreach (object o in a)
            ((Pocket**)Pocket.Data(p))[n++] = ObjectToPock(sdyalog, o, otp_flags, gchandle_flags);
        return p;
    }

    internal static unsafe object PockToObject(sDyalogInterfaces* sdyalog, Pocket* p)
    {
        return PockToType(sdyalog, p, -1, null);
    }

    internal static unsafe object PockToObject(sDyalogInterfaces* sdyalog, long p)
    {
        return PockToObject(sdyalog, (Pocket*)p);
    }

    internal static unsafe object PockToType(sDyalogInterfaces* sdyalog, long p, int el, Type t)
    {
        return PockToType(sdyalog, (Pocket*)p, el, t);
    }

    /// <summary>
    /// The whole array (el -1) or its element el, as type t; a null t takes the value as it
    /// comes: numbers as int or double, characters as char or string, references as their
    /// objects, arrays as .NET arrays of their shape. A value that does not fit t goes through an
    /// implicit operator of t that takes it as it comes, or throws.
    /// </summary>
    internal static unsafe object PockToType(sDyalogInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        if (p == null)
            return null;
        if (t != null && Nullable.GetUnderlyingType(t) != null)
            t = Nullable.GetUnderlyingType(t);
        if (el < 0)
        {
            bool chars = IsChar(p->eltype) || p->eltype == ELTYPES.APLFN;
            if ((t == typeof(string) || (t == null || t == typeof(object)) && p->rank == 1) && chars)
                return PockToString((long)p);
            if (p->rank == 0 || (p->count == 1 && t != null && !t.IsArray && t != typeof(object) && t != typeof(Array)))
                return PockToType(sdyalog, p, 0, t);
            return PockToArray(sdyalog, p, t);
        }
        byte* data = Pocket.Data(p);
        object v;
        switch (p->eltype)
        {
            case ELTYPES.APLPNTR: return PockToType(sdyalog, ((Pocket**)data)[el], -1, t);
            case ELTYPES.APLREF: v = GetSavedObject(((tagGCHANDLE**)data)[el]); break;
            case ELTYPES.APLBOOL: v = (int)data[el]; break;
            case ELTYPES.APLSINT: v = (int)((sbyte*)data)[el]; break;
            case ELTYPES.APLINTG: v = (int)((short*)data)[el]; break;
            case ELTYPES.APLLONG: v = ((int*)data)[el]; break;
            case ELTYPES.APLDOUB: v = ((double*)data)[el]; break;
            case ELTYPES.APLDECF: v = new Dec128(((unaligned_BID_UINT128*)data)[el]).ToDecimal(null); break;
            case ELTYPES.APLWCHAR8: v = (char)data[el]; break;
            case ELTYPES.APLWCHAR32: v = (char)((int*)data)[el]; break;
            default: v = ((char*)data)[el]; break;
        }
        if (t == null || t == typeof(object) || (v != null && t.IsInstanceOfType(v)))
            return v;
        if (v == null)
        {
            if (t.IsValueType)
                throw new InvalidCastException("Null cannot be converted to " + t);
            return null;
        }
        if (t.IsEnum && !(v is char))
            return Enum.ToObject(t, Convert.ChangeType(v, Enum.GetUnderlyingType(t)));
        if (t == typeof(string) && v is char c)
            return c.ToString();
        if (t == typeof(bool) && (v is int || v is double))
        {
            double d = Convert.ToDouble(v);
            if (d != 0 && d != 1)
                throw new InvalidCastException(d + " is not a boolean");
            return d == 1;
        }
        if (v is char ? t == typeof(char) : (IsNumber(t) || t == typeof(decimal)) && !(v is char))
        {
            if (t != typeof(double) && t != typeof(float) && t != typeof(decimal) && (v is double dd && dd != Math.Floor(dd) || v is decimal dm && dm != decimal.Floor(dm)))
                throw new InvalidCastException(v + " is not an integer");
            return Convert.ChangeType(v, t);
        }
        foreach (var mi in GetOpImplicits(t))
            if (mi.GetParameters()[0].ParameterType.IsInstanceOfType(v))
                return mi.Invoke(null, new[] { v });
        throw new InvalidCastException("Cannot convert " + v.GetType() + " to " + t);
    }

    internal static bool IsChar(ELTYPES t)
    {
        return t == ELTYPES.APLWCHAR8 || t == ELTYPES.APLWCHAR16 || t == ELTYPES.APLWCHAR32;
    }

    /// <summary>The array as a .NET array of its rank; the element type comes from t or from the elements.</summary>
    private static unsafe Array PockToArray(sDyalogInterfaces* sdyalog, Pocket* p, Type t)
    {
        Type et;
        if (t != null && t.IsArray)
        {
            et = t.GetElementType();
            if (t.GetArrayRank() != Math.Max(1, p->rank))
                throw new RankException("Rank " + p->rank + " does not fit " + t);
        }
        else if (t != null && t != typeof(object) && t != typeof(Array))
            throw new InvalidCastException("Cannot convert an array of shape " + string.Join(" ", Pocket.Shape(p)) + " to " + t);
        else
            switch (p->eltype)
            {
                case ELTYPES.APLBOOL: case ELTYPES.APLSINT: case ELTYPES.APLINTG: case ELTYPES.APLLONG: et = typeof(int); break;
                case ELTYPES.APLDOUB: et = typeof(double); break;
                case ELTYPES.APLDECF: et = typeof(decimal); break;
                case ELTYPES.APLWCHAR8: case ELTYPES.APLWCHAR16: case ELTYPES.APLWCHAR32: et = typeof(char); break;
                default: et = typeof(object); break;
            }
        var lengths = new int[Math.Max(1, p->rank)];
        lengths[0] = (int)p->count;
        for (int i = 0; i < p->rank; i++)
            lengths[i] = (int)p->shape[i];
        Array a = Array.CreateInstance(et, lengths);
        var index = new int[lengths.Length];
        for (int i = 0; i < p->count; i++)
        {
            a.SetValue(PockToType(sdyalog, p, i, et), index);
            for (int k = index.Length - 1; k >= 0 && ++index[k] == lengths[k]; k--)
                index[k] = 0;
        }
        return a;
    }

    internal static unsafe Pocket* StringToPock(sDyalogInterfaces* sdyalog, string s)
    {
        if (s == null)
            return RefPock(null);
        Pocket* p = Pocket.Make(ELTYPES.APLWCHAR16, s.Length);
        for (int i = 0; i < s.Length; i++)
            ((char*)Pocket.Data(p))[i] = s[i];
        return p;
    }

    /// <summary>The characters of the array as a string; other arrays give their value's text, null none.</summary>
    internal static unsafe string PockToString(long lp)
    {
        Pocket* p = (Pocket*)lp;
        if (p == null)
            return null;
        if (!IsChar(p->eltype) && p->eltype != ELTYPES.APLFN)
            return PockToObject(null, p)?.ToString();
        var chars = new char[p->count];
        for (int i = 0; i < chars.Length; i++)
            chars[i] = (char)PockToType(null, p, i, typeof(char));
        return new string(chars);
    }

    internal static unsafe long ObjectListToPock<T>(sDyalogInterfaces* sdyalog, List<T> list)
    {
        return (long)ObjectToPock(sdyalog, list.ToArray());
    }

    /// <summary>Whether the array is the interpreter's null: no array, or a reference to no object.</summary>
    internal static unsafe bool IsNullPocket(long lp)
    {
        Pocket* p = (Pocket*)lp;
        return p == null || (p->eltype == ELTYPES.APLREF && p->count == 1 && GetSavedObject(*(tagGCHANDLE**)Pocket.Data(p)) == null);
    }

    /// <summary>The number of elements in the array.</summary>
    internal static unsafe ulong fast_bndcalc(long lp)
    {
        Pocket* p = (Pocket*)lp;
        return p == null ? 0 : (ulong)p->count;
    }

    internal static unsafe object APLBOOLToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        return Pocket.Data(p)[el] != 0;
    }

    internal static unsafe object APLSINTToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        return (int)((sbyte*)Pocket.Data(p))[el];
    }

    internal static unsafe object APLINTGToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        return (int)((short*)Pocket.Data(p))[el];
    }

    internal static unsafe object APLLONGToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        return ((int*)Pocket.Data(p))[el];
    }

    /// <summary>The element as a char, or the whole array as a string when t is string.</summary>
    internal static unsafe object APLCHARToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        if (t == typeof(string))
            return PockToString((long)p);
        return PockToType(sdyalog, p, el, typeof(char));
    }
}
