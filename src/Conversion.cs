/*
 * The conversion layer: .NET values into interpreter arrays (pockets) and back.
 */
using System;
using System.Collections.Generic;

internal partial class Module1
{
    internal static unsafe Pocket* ObjectToPock(sDyalogInterfaces* sdyalog, object obj, OTP_FLAGS otp_flags, uint gchandle_flags) { throw new NotImplementedException(); }
    internal static unsafe object PockToObject(sDyalogInterfaces* sdyalog, Pocket* p) { throw new NotImplementedException(); }
    internal static unsafe object PockToObject(sDyalogInterfaces* sdyalog, long p) { return PockToObject(sdyalog, (Pocket*)p); }
    internal static unsafe object PockToType(sDyalogInterfaces* sdyalog, Pocket* p, int el, Type t) { throw new NotImplementedException(); }
    internal static unsafe object PockToType(sDyalogInterfaces* sdyalog, long p, int el, Type t) { return PockToType(sdyalog, (Pocket*)p, el, t); }
    internal static unsafe Pocket* StringToPock(sDyalogInterfaces* sdyalog, string s) { throw new NotImplementedException(); }
    internal static unsafe string PockToString(long p) { throw new NotImplementedException(); }
    internal static unsafe long ObjectListToPock<T>(sDyalogInterfaces* sdyalog, List<T> list) { throw new NotImplementedException(); }
    internal static bool bmw(long p) { throw new NotImplementedException(); }
    internal static ulong fast_bndcalc(long p) { throw new NotImplementedException(); }
    internal static unsafe object APLBOOLToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) { throw new NotImplementedException(); }
    internal static unsafe object APLSINTToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) { throw new NotImplementedException(); }
    internal static unsafe object APLINTGToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) { throw new NotImplementedException(); }
    internal static unsafe object APLLONGToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) { throw new NotImplementedException(); }
    internal static unsafe object APLCHARToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) { throw new NotImplementedException(); }
}
