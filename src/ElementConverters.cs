/*
 * Turns elements of interpreter pockets into .NET objects and supplies wide-character text helpers
 * for the rest of the bridge. Every converter has the same shape: a pocket pointer, an element
 * index and the target Type in, a boxed object out. Enum targets are reached in two steps, first
 * converting to a boolean or Int32 value and then calling Enum.ToObject, and every character width
 * shares the one APLCHARToObject path. Separately, UTF-8 buffers and BOM-marked text files are
 * decoded into chars, and C library calls on wide strings are exposed under short g-prefixed
 * names, with a classifier for printf-style format characters.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

partial class Module1
{
   internal unsafe static Object
    APLWCHAR16ToInt64(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLWCHAR16ToUInt64(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLWCHAR16ToSingle(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLWCHAR16ToDouble(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLWCHAR16ToEnum(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLWCHAR16ToDecimal(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLWCHAR16ToDec128(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLWCHAR32ToSByte(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLWCHAR32ToByte(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLWCHAR32ToBoolean(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLWCHAR32ToInt16(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLWCHAR32ToUInt16(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLWCHAR32ToInt32(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLWCHAR32ToUInt32(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLWCHAR32ToInt64(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLWCHAR32ToUInt64(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLWCHAR32ToSingle(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLWCHAR32ToDouble(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLWCHAR32ToEnum(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLWCHAR32ToDecimal(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLWCHAR32ToDec128(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, 
	 Type t)
   {  return null;
   }

   internal unsafe static Object
    APLBOOLToChar(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLBOOLToString(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLBOOLToDec128(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLSINTToChar(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLSINTToString(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLINTGToSByte(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLINTGToChar(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLINTGToString(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLLONGToChar(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLLONGToSByte(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLLONGToByte(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLLONGToInt16(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLLONGToUInt16(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLLONGToString(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDOUBToChar(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDOUBToSByte(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDOUBToByte(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDOUBToBoolean(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDOUBToInt16(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDOUBToUInt16(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDOUBToInt32(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDOUBToUInt32(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDOUBToUInt64(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDOUBToString(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDOUBToEnum(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDOUBToDateTime(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDECFToChar(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDECFToSByte(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDECFToByte(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDECFToBoolean(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDECFToInt16(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDECFToUInt16(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDECFToInt32(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDECFToUInt32(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDECFToUInt64(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDECFToString(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDECFToEnum(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLDECFToDateTime(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLPNTRToChar(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLPNTRToSByte(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLPNTRToByte(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLPNTRToBoolean(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLPNTRToInt16(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLPNTRToUInt16(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLPNTRToInt32(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLPNTRToUInt32(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLPNTRToInt64(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLPNTRToUInt64(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLPNTRToSingle(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLPNTRToDouble(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLPNTRToDecimal(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLPNTRToDec128(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return null;
   }

   internal unsafe static Object
    APLBOOLToEnum(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  
      // Goes through APLBOOLToObject rather than an Int32 helper, so Enum.ToObject receives
      // whatever object that helper boxes; t must be an enum type, since Enum.ToObject throws
      // ArgumentException for any other Type.
      Object o = APLBOOLToObject(sdyalog, p, el, t);
      
      // A null from the first step is handed back unchanged, so a failed base conversion never
      // reaches Enum.ToObject.
      if (o != null)
         o = System.Enum.ToObject(t, o);
      
      return o;
   }

   internal unsafe static Object
    APLSINTToEnum(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  
      // The element is narrowed by APLSINTToInt32 first. For example, 3 with an enum whose member
      // Green equals 3 gives Green, while a number with no named member still gives an enum value
      // holding that number, because Enum.ToObject does not validate.
      Object o = APLSINTToInt32(sdyalog, p, el, t);
      
      if (o != null)
         o = System.Enum.ToObject(t, o);
      
      return o;
   }

   internal unsafe static Object
    APLINTGToEnum(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  
      // Same two-step path as APLSINTToEnum, with APLINTGToInt32 deciding how elements are
      // narrowed to Int32.
      Object o = APLINTGToInt32(sdyalog, p, el, t);
      
      if (o != null)
         o = System.Enum.ToObject(t, o);
      
      return o;
   }

   internal unsafe static Object
    APLLONGToEnum(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  
      // Same two-step path; APLLONGToInt32 decides what happens to values that do not fit Int32
      // before the enum is built.
      Object o = APLLONGToInt32(sdyalog, p, el, t);
      
      if (o != null)
         o = System.Enum.ToObject(t, o);
      
      return o;
   }

   /// <summary>
   /// Ignores el and t and converts the whole pocket through PockToObject, so the result depends
   /// neither on the element asked for nor on the target type.
   /// </summary>
   internal unsafe static Object
    APLDECFToObject(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   {  return PockToObject(sdyalog, p);
   }

   /// <summary>
   /// All four character widths here forward to APLCHARToObject, so any change to character
   /// conversion belongs in that one method.
   /// </summary>
   internal unsafe static Object
      APLNCHARToObject(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   // Unicode -> char/string - the same
   {  return APLCHARToObject(sdyalog, p, el, t);
   }

   internal unsafe static Object
     APLWCHAR8ToObject(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   // UTF8 -> char/string 
   {  return APLCHARToObject(sdyalog, p, el, t);
   }

   internal unsafe static Object
     APLWCHAR16ToObject(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   // UTF16 -> char/string 
   {  return APLCHARToObject(sdyalog, p, el, t);
   }

   internal unsafe static Object
     APLWCHAR32ToObject(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, Type t)
   // UTF32 -> char/string 
   {
       return APLCHARToObject(sdyalog, p, el, t);
   }


   /// <summary>
   /// len counts bytes, not characters: the bytes are copied into a managed array and then decoded,
   /// so a three-byte multi-byte sequence gives one char and len 0 gives an empty string; no
   /// terminator is looked for.
   /// </summary>
   internal unsafe static String
    PtrToStringUTF8(byte* ptr, int len) 
    {   
        byte[] my_bytes = new byte[len];
        Marshal.Copy((IntPtr)ptr, my_bytes, 0, len);        
        return new System.Text.UTF8Encoding().GetString(my_bytes, 0, len);       
    }

   internal static char[]
   __ReadUnicodeFile(string file, int bytes_to_read)
   /* Contents of file are [0xFF, 0xFE] + UTF16LE or 
    *                      [0xEF, 0xBB, 0xBF] + UTF8
    * Returns UTF16 contents in a C# Unicode string array 
    * Returns null if there is a problem.
    */
   {  
       // Stays null unless one of the two byte order marks is recognised, so a file with no mark,
       // a file shorter than two bytes (its mark is never read) or any exception yields null.
       char[] workspace8TXT = null;
       try
       {
           using (Stream stream = File.Open(file, FileMode.Open, FileAccess.Read))
           if (stream != null)
           {
               byte[] data = null;
               byte[] bom = new byte[2];
               int bytes_available = (int)stream.Length;
               
               if (bytes_available >= 2)
                   stream.Read(bom, 0, 2);   

               // Only the first two bytes choose the branch; the third byte of the UTF-8 mark is
               // read past without being compared.
               if (bom[0] == 0xEF && bom[1] == 0xBB)
               {  
                   // skip the third byte of the UTF8 byte order mark
                   stream.Read(bom, 0, 1);  
                   // All three mark bytes come off the payload size, so a 10-byte file leaves 7
                   // bytes to decode.
                   bytes_available = bytes_available - 3;

                   // -1 asks for the whole remaining payload; any other value is used as given as
                   // the byte count to read and decode.
                   bytes_to_read = bytes_to_read == -1 
                                    ? bytes_available 
                                    : bytes_to_read;  

                   data = new byte[bytes_to_read];

                   bytes_to_read = stream.Read(data, 0, bytes_to_read);

                   UTF8Encoding dataUTF8 = new UTF8Encoding();
                   // Counting chars first lets the output array be sized exactly: 7 ASCII bytes
                   // give 7 chars, while a three-byte multi-byte sequence counts as one.
                   int count = dataUTF8.GetCharCount(data, 0, bytes_to_read);

                   workspace8TXT = new char[count];
                   dataUTF8.GetChars(data, 0, bytes_to_read, workspace8TXT, 0);


               }
               else if (bom[0] == 0xFF && bom[1] == 0xFE)
               {  
                   // Only the two mark bytes are skipped in this branch, so a 10-byte file leaves
                   // 8 bytes, which decode to 4 UTF-16 chars.
                   bytes_available = bytes_available-2;
                   
                   bytes_to_read = bytes_to_read == -1
                                    ? bytes_available
                                    : bytes_to_read;

                   data = new byte[bytes_to_read];
                   bytes_to_read = stream.Read(data, 0, bytes_to_read);

                   // A default UnicodeEncoding decodes little-endian, which matches the FF FE mark
                   // tested above.
                   UnicodeEncoding dataUTF16 = new UnicodeEncoding();

                   int count = dataUTF16.GetCharCount(data, 0, bytes_to_read); 

                   workspace8TXT = new char[count];
                   dataUTF16.GetChars(
                       data,          // input
                       0,             // index 
                       bytes_to_read, // count
                       workspace8TXT, // &output
                       0);            
               }
               stream.Close();
           }
       }

       catch (Exception) { /* ignore errors to allow fallback */ }
       return workspace8TXT;
   }
};

partial class Module1 {
    /// <summary>
    /// Forwards every argument to FormatMessageW, the wide-character form, so lpBuffer is a UTF-16
    /// buffer and nSize counts characters rather than bytes.
    /// </summary>
    internal unsafe  static uint FormatMessage(uint dwFlags, void* lpSource,
             uint dwMessageId,
             uint dwLanguageId,
             char* lpBuffer,
             uint nSize,
             byte **Arguments)
    { return FormatMessageW(dwFlags, lpSource, dwMessageId, 
                           dwLanguageId, lpBuffer,nSize, Arguments);
    }
};

// Routines that mimic C library routines
partial class Module1 {

   /// <summary>
   /// The (char) cast keeps only the low 16 bits of c, so 0x10041 is tested as 0x0041; the result
   /// is iswalpha's int, nonzero for letters.
   /// </summary>
   internal static int 
   gisalpha( Int32 c) 
   {  return (iswalpha((char)c));
   }   
   
   /// <summary>
   /// Tests the ASCII digit range directly with no library call: '7' gives c-'0' = 7 and returns 1,
   /// while 'a' gives 49 and '/' gives -1, both returning 0; non-ASCII digits always give 0.
   /// </summary>
   internal static int
    gisdigit(int c)
   {  return (0<=(c-'0') && (c-'0')<=9)?1:0 ;   
  }

   
   /// <summary>
   /// Truncates to 16 bits in the same way as gisalpha before calling towlower; gtoupper below does
   /// the same with towupper.
   /// </summary>
   internal static int
    gtolower(int c)
   {  return towlower((char) c);
   }

   internal static int
    gtoupper(int c)
   {  return towupper((char) c);
   }

    // String comparison
   unsafe internal static int 
    gstrnicmp(char* s0, char* s1, UInt64 count)
   {  
      // Compares at most count wide characters, ignoring case; a negative, zero or positive result
      // orders s0 against s1, and 0 means the two match within count.
      return wcsnicmp(s0, s1, count);
   }

   unsafe internal static int 
    gstrncmp(char* s1, char* s2, UInt64 count)
   {  
      // Case-sensitive counterpart of gstrnicmp with the same count limit and sign convention.
      return wcsncmp(s1,s2, count);
   }

   // Searching
   unsafe internal static char* 
    gstrchr(char *s1, [MarshalAs(UnmanagedType.U2)]char ch)
   {  return wcschr(s1, ch);  }

   /// <summary>
   /// Returns a pointer to the last occurrence of ch in s1, or null when ch is absent; gstrchr
   /// above returns the first. The U2 marshalling keeps ch a 16-bit value.
   /// </summary>
   unsafe internal static char* 
    gstrrchr(char *s1, [MarshalAs(UnmanagedType.U2)]char ch)
   {  return wcsrchr(s1, ch);  }

   /// <summary>
   /// Length of the leading run of s1 made only of characters from s2: s1 "aab1" with s2 "ab" gives
   /// 3. gstrcspn below counts the leading run made of characters not in s2.
   /// </summary>
   unsafe internal static UInt64
    gstrspn(char* s1, char* s2)
   {  return wcsspn(s1, s2);
   }

   unsafe internal static UInt64
    gstrcspn(char* s1, char* s2)
   {  return wcscspn(s1,s2);
   }

   unsafe internal static char* 
    gstrpbrk(char *s1, char* s2)
   {  return wcspbrk(s1,s2);
   }

   unsafe internal static char* 
    gstrstr(char *s1, char* s2)
   {  return wcsstr(s1,s2);
   }
   
   unsafe internal static char* 
    gstrtok(char *s1, char *s2, char **ptr)
   {  
       // ptr carries the scan position between calls: pass s1 on the first call and null
       // afterwards to continue through the same buffer, which is changed in place as each
       // delimiter is overwritten by a terminator.
       return wcstok(s1, s2, ptr);
   }
   
   // Linking Strings
   unsafe internal static char * 
   gstrncat(char *s1, char *s2, UInt64 count)
   {  return wcsncat(s1, s2, count);   
   }
   
   /// <summary>
   /// Copies at most count wide chars. If s2 is shorter, the rest of the count is filled with
   /// zeros; if it is not shorter, s1 gets no terminator.
   /// </summary>
   unsafe internal static char * 
    gstrncpy(char *s1, char *s2, UInt64 count)
   {  
       return wcsncpy(s1, s2, count);
   }

    /// <summary>
    /// Sorts one printf-style format character: conversion specifiers and '%' end a specification,
    /// length modifiers come before one, and everything else (flags, digits, '.', '*') is QualNone.
    /// In "%5ld", '5' gives QualNone, 'l' gives QualLength and 'd' gives QualConversion. Uppercase
    /// letters other than A, E, F, G, X and L also give QualNone.
    /// </summary>
    internal static QUALIFIER
    GetFormatQualifier([MarshalAs(UnmanagedType.U2)]char gc)
    {
    // printf-style format characters
        switch(gc){
        case '%':
        case 'A':
        case 'E':
        case 'F':
        case 'G':
        case 'X':
        case 'a':
        case 'c':
        case 'd':
        case 'e':
        case 'f':
        case 'g':
        case 'i':
        case 'n':
        case 'o':
        case 'p':
        case 's':
        case 'u':
        case 'x':   // Conversion specifier
                {
                return QUALIFIER.QualConversion;
                }
        case 'L':
        case 'h':
        case 'j':
        case 'l':
        case 't':
        case 'z':   // Length modifier
                {
                return QUALIFIER.QualLength;
                }
        }
        return QUALIFIER.QualNone;
    }

   /// <summary>
   /// gatol and gatoi both parse base 10 through wcstol with no end pointer, so trailing text is
   /// ignored and the caller cannot learn where parsing stopped.
   /// </summary>
   unsafe internal static int 
   gatol(char* cp)
   {  return wcstol(cp, (char**)null, 10 ); }
   
   unsafe internal static int 
   gatoi(char* cp)
   {  return wcstol(cp, (char**)null, 10 ); }

   /// <summary>
   /// radix goes straight to _itow, so 255 with radix 16 gives "ff"; str must hold the digits, any
   /// sign and the terminator.
   /// </summary>
   unsafe internal static char*
    gitoa(Int32 value, char *str, Int32 radix)
   {  return _itow(value,str,radix);  }
   
    
   unsafe internal static char* 
   gltoa(Int32 value, char *str, Int32 radix)
   {  return _ltow(value,str,radix);  }
   
   
   unsafe internal static double
   gstrtod(char *cp, char** ep)
   {  return wcstod(cp, ep); }

   
   unsafe internal static uint
   gstrtoul(char* cp, char** ep, int  @base)
   {  return wcstoul(cp, ep, @base); }

   unsafe internal static int
   gstrtol(char* cp, char** ep, int  @base)
   {  return wcstol(cp, ep, @base); }      
   
   /// <summary>
   /// Uses the same wcstoul call as gstrtoul and only widens the result to UInt64.
   /// </summary>
   unsafe internal static UInt64
   gstrtoumax(char* cp, char** ep, int  @base)
   {  return wcstoul(cp, ep, @base); }
};
