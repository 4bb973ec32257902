/*
 * Interpreter arrays that .NET methods receive by reference. A parameter of type Localp gets a
 * Localp over the argument's slot, whose array it reads, writes in place or replaces; one of type
 * ByRef gets a ByRef holding the argument's value, whose final value comes back to the
 * interpreter after the call's result, as a ref parameter's does.
 */
using System;
using Telsalin;

internal partial class Module1
{
    /// <summary>
    /// A parameter of type Localp or ByRef made from the argument slot (el -1 the whole array,
    /// else item el) instead of a converted value; false when the type is neither. A ByRef that
    /// the argument refers to is passed as it is; one made over a .NET array that the argument
    /// refers to copies the values set later into that array.
    /// </summary>
    internal static unsafe bool CoerceByReference(sDyalogInterfaces* sdyalog, Type t, LOCALP* args, int el, out object value)
    {
        value = null;
        if (t != typeof(Localp) && t != typeof(ByRef))
            return false;
        Pocket* p = args->p;
        if (el >= 0)
            p = p->eltype == ELTYPES.APLPNTR ? ((Pocket**)Pocket.Data(p))[el] : ObjectToPock(sdyalog, PockToType(sdyalog, p, el, null));
        if (t == typeof(Localp))
        {
            value = new Localp(new Telsalin.TelsalinWorkspace(sdyalog)) { p = (IntPtr)p };
            if (el < 0)
                ((Localp)value).argslot = args;
            return true;
        }
        value = PockToObject(sdyalog, p);
        if (!(value is ByRef))
        {
            var b = new ByRef();
            b._ByRef(value, value, p != null && p->eltype == ELTYPES.APLREF && value is Array ? 4 : 0);
            value = b;
        }
        return true;
    }
}
