/*
 * Converts any object's ToString text to UTF-32 bytes, always reporting the byte count and filling
 * a buffer only when asked.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

partial class Module1
{
     unsafe
    internal static byte[]
    ObjectToUTF32Bytes(Object val, Int32 *nbytes, [MarshalAs(UnmanagedType.U1)]bool fill)
    {   string s = val.ToString();
        byte[] bstr = null;
        Int32 count;
        UTF32Encoding utf32enc = new UTF32Encoding();
        

        // Four bytes per code point, so "ab" gives 8; with fill false a caller can size its
        // storage first.
        count = utf32enc.GetByteCount(s);
        *nbytes = count;
        if (fill)
        {
            bstr = new byte[count];
            utf32enc.GetBytes(s,0,s.Length,bstr,0);
            return bstr;
        }
        
        return null;      
    }
}
