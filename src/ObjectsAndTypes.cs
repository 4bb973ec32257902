/*
 * Lets the interpreter use .NET objects by keeping them behind GCHandle-backed handles and mapping
 * results, exceptions and stack traces back into interpreter values. Entry points receive handles
 * and raw character buffers and resolve them through GetSavedObject. They do their work with
 * reflection and return either a new handle from SaveObject or an integer code, where 0 means
 * success and other values come from ReturnException or are fixed codes. The remaining helpers
 * read assembly metadata into the interpreter, build closed generic types and methods, and emit IL
 * for the constructor of generated delegate types, which must be called while the type builder is
 * still open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Windows.Forms;
using Telsalin;

internal partial class Module1
{
    /// <summary>
    /// Invokes the named operator through CallObjectOperator on the objects behind hl and hr. A
    /// non-null result is converted with ObjectToPock using OTP_SAVE and its pointer is written
    /// into rslt as a 64-bit value. Returns 0 on success, 11 when the operator produced null (rslt
    /// is then left untouched), or the code ReturnException gives for a thrown exception.
    /// </summary>
    internal static unsafe int RunBinaryOperator(sDyalogInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hl, tagGCHANDLE* hr,
      LOCALP* rslt, char* name,
      int fn)
    {
        int error;
        object obj;
        error = 0;
        try
        {
            if (null != (obj = CallObjectOperator(sdyalog, args, hl, hr, name, fn)))
            {
                *(long*)rslt = (long)ObjectToPock(sdyalog, obj);
            }
            else
            {
                error = 11;
            }
        }
        catch (Exception ex)
        {
            error = ReturnException(sdyalog, ex);
        }

        return error;
    }

    /// <summary>
    /// Follows exactly the same steps and codes as RunBinaryOperator, including the null-result
    /// code 11 and the 64-bit pointer write into rslt.
    /// </summary>
    internal static unsafe int RunBoolOperator(sDyalogInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hl, tagGCHANDLE* hr,
      LOCALP* rslt, char* name,
      int fn)
    {
        int error;
        object obj;
        error = 0;
        try
        {
            if (null != (obj = CallObjectOperator(sdyalog, args, hl, hr, name, fn)))
            {
                *(long*)rslt = (long)ObjectToPock(sdyalog, obj);
            }
            else
            {
                error = 11;
            }
        }
        catch (Exception ex)
        {
            error = ReturnException(sdyalog, ex);
        }

        return error;
    }

    // Utility Methods

    internal static void CheckSyserror(DyalogSyserrorException ex)
    {
        // A null exception means no syserror was recorded, and the method returns normally.
        if (ex != null)
        {
            throw new DyalogHadSyserrorException(ex);
        }
    }

    // Internal Utility methods
    internal static unsafe void _InSysError(sDyalogInterfaces* sdyalog, int code)
    {
        // Records the syserror with the interpreter before throwing, so a caller that catches it
        // can still be checked later through CheckSyserror. This method never returns normally.
        var syserr = new DyalogSyserrorException(code);
        InterpreterHadSyserror(sdyalog, syserr);
        throw syserr;
    }

    /// <summary>
    /// The U1 marshalling makes the bool a single byte for native callers.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BridgeOnStack(int allowed)
    {
        int i;
        var st = new StackTrace();
        // Frame 0 is this method, so starting at allowed + 1 skips it and the next allowed
        // callers. For example, allowed = 1 starts the scan at frame 2. The result is true as soon
        // as any deeper frame belongs to this assembly.
        for (i = allowed + 1; i < st.FrameCount; i++)
        {
            if (st.GetFrame(i).GetMethod().DeclaringType.Assembly == Assembly.GetExecutingAssembly())
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the current managed stack as one string per frame, with the leading indent removed
    /// and with the bridge's own dispatch frames dropped.
    /// </summary>
    internal static string[] GenerateStack()
    {
        int i, j;
        int delta, count;
        var st = Environment.StackTrace;
        // Splitting a CRLF-separated trace on both characters leaves an empty string between each
        // pair. For example, "   at A()\r\n   at B()" becomes ["   at A()", "", "   at B()"].
        var ss = st.Split(new[]
        {
            '\n',
            '\r'
        });
        for (j = 0; j < ss.Length; j++)
        {
            // Removes an empty entry by shifting the rest left one place and nulling the last
            // slot, so the real frame lines stay in order.
            if (ss[j] is not null && 0 == ss[j].Length)
            {
                for (i = j; i < ss.Length - 1; i++)
                    ss[i] = ss[i + 1];
                ss[i] = null;
            }
        }

        for (i = 0; i < ss.Length; i++)
        {
            var line = ss[i];
            if (line is not null)
            {
                // Drops the indented "at " prefix of each frame line (six characters on .NET
                // Framework, five on Mono, which also puts a space before the parameter list), which
                // leaves the bare method signature that the StartsWith checks below compare against.
                line = line.Substring(line.IndexOf("at ") + 3).Replace(" (", "("); // indent
                ss[i] = line;
                if (ss[i].StartsWith("ToDyalog.Call("))
                {
                    // remove ourselves
                    delta = i < 6 ? i : 6;
                    Array.Clear(ss, i - delta, delta);
                }
                else if (ss[i].StartsWith("ToDyalogDelegates.Load("))
                {
                    // Nulls this frame together with the four lines above it.
                    Array.Clear(ss, i - 4, 5);
                }
                else if (ss[i].StartsWith("ThreadSync.StartSync("))
                {
                    // Nulls this frame together with the six lines above it.
                    Array.Clear(ss, i - 6, 7);
                }
            }
        }

        // Two passes are used: the first counts the surviving lines so the result array can be
        // sized exactly, and the second copies those lines in their original order.
        count = 0;
        for (i = 0; i < ss.Length; i++)
            if (ss[i] is not null)
                count++;
        var ts = new string[count];

        count = 0;
        for (i = 0; i < ss.Length; i++)
        {
            var s = ss[i];
            if (s is not null)
            {
                ts[count] = s;
                count++;
            }
        }
        return ts;
    }

    // the ArrayIndexer type that matches the rank of <arr>, for elements of type <t>.
    internal static Type GetArrayIndexerType(Array arr, Type t)
    {
        Type[] indexers =
        {
            typeof(ArrayIndexer1<>),
            typeof(ArrayIndexer2<>),
            typeof(ArrayIndexer3<>),
            typeof(ArrayIndexer4<>),
            typeof(ArrayIndexer5<>),
            typeof(ArrayIndexer6<>),
            typeof(ArrayIndexer7<>),
            typeof(ArrayIndexer8<>),
            typeof(ArrayIndexer9<>),
            typeof(ArrayIndexer10<>),
            typeof(ArrayIndexer11<>),
            typeof(ArrayIndexer12<>),
            typeof(ArrayIndexer13<>),
            typeof(ArrayIndexer14<>),
            typeof(ArrayIndexer15<>)
        };
        // For example, an int[,] has rank 2 and yields ArrayIndexer2<int>. Ranks above 15 yield
        // null.
        var rank = arr.Rank;
        if (rank < 1 || rank > indexers.Length)
            return null;
        return indexers[rank - 1].MakeGenericType(new[] { t });
    }

    /// <summary>
    /// Finds the default indexed property of t and returns a handle to a PropertyInfo[] holding
    /// every public property with that name, so all overloads are kept. It returns null when t has
    /// no single DefaultMemberAttribute or when an exception occurs; in that case the exception is
    /// displayed rather than returned.
    /// </summary>
    internal static unsafe tagGCHANDLE* _FindNetDefaultProp(sDyalogInterfaces* sdyalog,
      object obj, Type t, tagGCHANDLE** gc_indexer,
      uint* fnsyn)
    {
        try
        {
            var att = typeof(DefaultMemberAttribute);
            var aa = t.GetCustomAttributes(att, true);
            // Arrays carry no DefaultMemberAttribute. Instead, the array is wrapped in the
            // ArrayIndexer that matches its rank, the wrapper's handle is handed to the caller
            // through gc_indexer, and the search runs again on the wrapper type. That second call
            // passes null for gc_indexer, so it must not reach this branch again.
            if (0 == aa.Length && t.IsArray)
            {
                var ctorArgs = new object[1] { obj };
                var tt = GetArrayIndexerType((Array)obj, t.GetElementType());
                var ii = Activator.CreateInstance(tt, ctorArgs);
                *gc_indexer = SaveObject(ii);
                return _FindNetDefaultProp(sdyalog, ii, tt, null, fnsyn);
            }
            else if (1 == aa.Length)
            {
                var nm = ((DefaultMemberAttribute)aa[0]).MemberName;
                var mm = t.FindMembers(MemberTypes.Property,
                                                BindingFlags.Public |
                                                BindingFlags.Instance |
                                                BindingFlags.Static,
                                                Type.FilterName,
                                                nm);
                // fnsyn is reset here, and bit 4 is set once if any overload takes index
                // parameters.
                var o = new PropertyInfo[mm.Length];
                *fnsyn = 0;
                for (var i = 0; i < mm.Length; i++)
                {
                    o[i] = mm[i] as PropertyInfo;
                    // in SAPL, the display syntax something like 
                    // <object>.Item[ <indexes> ] is meaningless, as 
                    // we interpret it as being parts of NAME (<object>)
                    // a subscripted or indexed property name.
                    // property_name [ <indexes> ] . 
                    if (0 == *fnsyn && o[i].GetIndexParameters().Length > 0)
                    {
                        *fnsyn |= 4;
                    }
                }
                return SaveObject(o);
            }
        }
        catch (Exception ex)
        {
            _DisplayException(sdyalog, ex, 0);
        }

        return null;
    }


    /// <summary>
    /// Looks up a nested type by name when a parent type handle is given. Otherwise it resolves the
    /// name through _IsType against ac. Either way the result is wrapped in a new handle.
    /// </summary>
    internal static unsafe tagGCHANDLE* _GetMyType(sDyalogInterfaces* sdyalog,
            tagGCHANDLE* ptype, tagGCHANDLE* ac, char* name)
    {
        var nm = new string(name);
        Type tt;
        if (ptype is not null)
            tt = ((Type)GetSavedObject(ptype)).GetNestedType(nm);
        else
            tt = _IsType(ac, nm);
        return SaveObject(tt);
    }

    // it catenates two arrays.
    internal static Type[] CatenateTypes(Type[] all, Type[] some)
    {
        // For example, all = {int, string} and some = {bool} yield {int, string, bool}.
        int i, j;
        var ii = new Type[some.Length + all.Length];
        i = 0;
        while (i < all.Length)
        {
            ii[i] = all[i];
            i++;
        }

        j = 0;
        while (j < some.Length)
        {
            ii[i] = some[j];
            j++;
            i++;
        }

        return ii;
    }

    /// <summary>
    /// Returns the members of some that do not occur in all, keeping their order and any
    /// duplicates. For example, all = {int, string} and some = {string, bool, bool} yield {bool,
    /// bool}. Each comparison is by Type reference equality.
    /// </summary>
    internal static Type[] TypesNotIn(Type[] all, Type[] some)
    {
        int i, j, k, y;

        var a = new ArrayList();
        j = 0;
        while (j < some.Length)
        {
            k = 0;
            y = 0;
            while (k < all.Length)
            {
                if (all[k] == some[j])
                    y = 1;
                k++;
            }

            if (0 == y)
                a.Add(some[j]);

            j++;
        }

        var bb = new Type[a.Count];
        var aa = a.ToArray(typeof(Type));
        i = 0;
        while (i < a.Count)
        {
            bb[i] = aa.GetValue(i) as Type;
            i++;
        }

        return bb;
    }

    /// <summary>
    /// Reports only the first instance method with this name, public or not, as bit flags: 32768
    /// when virtual, 64 when static, 1 when public. It returns 0 when no such method exists.
    /// </summary>
    internal static unsafe uint _GetMemberFlags(tagGCHANDLE* type, char* name, ulong nlen)
    {
        uint f;
        MemberInfo[] mi;
        var t = (Type)GetSavedObject(type);
        string nm = AVToString(name, nlen);
        f = 0;
        mi = t.FindMembers(MemberTypes.Method,
                                              BindingFlags.Public |
                                              BindingFlags.NonPublic |
                                              BindingFlags.Instance,
                                              Type.FilterName,
                                              nm);
        if (mi.Length > 0)
        {
            var mb = (MethodBase)mi[0];
            f |= 0 == ((uint)mb.Attributes & (uint)MethodAttributes.Virtual) ? 0 : 32768u;
            f |= 0 == ((uint)mb.Attributes & (uint)MethodAttributes.Static) ? 0 : 64u;
            f |= ((uint)mb.Attributes & (uint)MethodAttributes.MemberAccessMask) != (uint)MethodAttributes.Public ? 0 : 1u;
        }

        return f;
    }
    /// <summary>
    /// Returns 1 when cType has a public method with the same name and exact parameter types as the
    /// interface's public instance method of that name. Return types are not compared, and the
    /// result is 0 when the interface has no such method.
    /// </summary>
    internal static unsafe uint _ClassImplementsMember(tagGCHANDLE* cType, tagGCHANDLE* iType, char* name, ulong n_len)
    {
        int i;
        Type[] mtypes;
        ParameterInfo[] ptypes;
        MethodInfo mii, imi;
        string mname;
        var cc = GetSavedType(null, cType);
        var ii = GetSavedType(null, iType);
        mname = new string(name, 0, (int)n_len);
        imi = ii.GetMethod(mname, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
        mii = null;
        if (imi is not null)
        {
            ptypes = imi.GetParameters();
            mtypes = new Type[ptypes.Length];
            for (i = 0; i < mtypes.Length; i++)
                mtypes[i] = ptypes[i].ParameterType;
            mii = cc.GetMethod(mname, mtypes);
        }

        return (uint)((null != mii) ? 1 : 0);
    }

    /// <summary>
    /// fn holds an overload set, the member list that _IsMember saves. Every candidate whose
    /// generic arity equals the number of type arguments is closed over those arguments.
    /// </summary>
    internal static unsafe int _MakeGenericFunction(sDyalogInterfaces* sdyalog,
                                                    tagGCHANDLE* fn, tagGCHANDLE** argtypes, tagGCHANDLE** rslt)
    {
        ulong i;
        Exception ex = null!;
        MethodInfo mi;
        MethodBase[] mbs;
        var tt = GetTypeArray(argtypes);

        mbs = Array.ConvertAll((MemberInfo[])GetSavedObject(fn), m => m as MethodBase);
        var a = new List<MethodBase>();
        for (i = 0L; i < (ulong)mbs.LongLength; i++)
        {
            try
            {
                // A closing failure, such as unmet constraints or a non-MethodInfo entry, is
                // caught so that the other overloads are still tried. Only the last exception is
                // kept.
                mi = (mbs[i] as MethodInfo);
                if (mi.GetGenericArguments().Length == tt.Length)
                {
                    mi = mi.MakeGenericMethod(tt);
                    a.Add(mi);
                }
            }
            catch (Exception e)
            {
                ex = e;
            }
        }

        // If at least one overload closes, its handle is returned with code 0 even when others
        // failed. If none close and nothing threw, 0 is returned and rslt is left unset.
        if (0 != a.Count)
        {
            *rslt = SaveObject(a.ToArray());
            return 0;
        }
        else if (ex is not null)
        {
            return ReturnException(sdyalog, ex);
        }

        return 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasGenericName(Type t, string name)
    {
        string[] parts;
        ulong i;
        bool allDigits;
        string suffix;

        // Matches a generic type definition whose full name starts with name and whose text after
        // the last backtick is all digits. For example, "System.Collections.Generic.List`1"
        // matches "System.Collections.Generic.List".
        if (false == t.IsGenericTypeDefinition)
            return false;

        if (false == t.FullName.StartsWith(name))
            return false;

        parts = t.FullName.Split(new[] { '`' });
        suffix = parts[parts.Length - 1];

        allDigits = true;
        for (i = 0L; i < (ulong)suffix.Length; i++)
            allDigits &= char.IsDigit(suffix[(int)i]);
        return allDigits;
    }

    internal static unsafe tagGCHANDLE* _ConstructType(sDyalogInterfaces* sdyalog, tagGCHANDLE* classtype, tagGCHANDLE** argtypes)
    {
        Type t;
        Type[] tt;
        t = (Type)GetSavedObject(classtype);
        tt = GetTypeArray(argtypes);
        // Failures such as a wrong argument count or unmet constraints are reported to the
        // interpreter and give null. The handle lookups above sit outside this try block.
        try
        {
            return SaveObject(t.MakeGenericType(tt));
        }
        catch (Exception e)
        {
            ReturnException(sdyalog, e);
            return null;
        }
    }

    internal static unsafe Pocket* ObjectToPock(sDyalogInterfaces* sdyalog, object obj, OTP_FLAGS otp_flags)
    {
        // Converts with the given flags and a gchandle flag value of 0.
        return ObjectToPock(sdyalog, obj, otp_flags, 0);
    }

    internal static unsafe Pocket* ObjectToPock(sDyalogInterfaces* sdyalog, object obj)
    {
        // Uses the default OTP_SAVE conversion with a gchandle flag value of 0.
        return ObjectToPock(sdyalog, obj, OTP_FLAGS.OTP_SAVE, 0);
    }

    internal static unsafe Pocket* ObjectToNewPock(sDyalogInterfaces* sdyalog, object obj, uint gchandle_flags)
    {
        // Creates a new pocket with OTP_NEW, passing the caller's gchandle flags through.
        return ObjectToPock(sdyalog, obj, OTP_FLAGS.OTP_NEW, gchandle_flags);
    }

    internal static unsafe string AVToString(char* buf, ulong len)
    {
        // Copies exactly len characters, so the buffer need not be terminated. len is cast to int.
        return new string(buf, 0, (int)len);
    }

    internal static unsafe string AVToString(char* buf)
    {
        // Reads up to the first null character.
        return new string(buf);
    }

    /// <summary>
    /// Stores val into arrayPtr at elem, with any nonzero value becoming 1. as_type 3 stores a
    /// bool, 13 a decimal, and any other value a byte.
    /// </summary>
    internal static void _SetValue(Array arrayPtr, int val, long[] elem, long[] dims, int inc, int as_type)
    {
        int val2;
        decimal val3;
        int rank = dims.Length;
        if (3 == as_type)
        {
            val2 = (0 == val) ? 0 : 1;
            arrayPtr.SetValue(1 == val2, elem);
        }
        else if (13 == as_type)
        {
            val3 = (0 == val) ? 0 : 1;
            arrayPtr.SetValue(val3, elem);
        }
        else
        {
            val2 = (0 == val) ? 0 : 1;
            arrayPtr.SetValue((byte)val2, elem);
        }

        // When inc is nonzero, elem is advanced like an odometer in row-major order, carrying from
        // the last index toward the first. For example, dims {2,3} and elem {0,2} become {0,3},
        // which then carries to {1,0}.
        if (0 != inc)
        {
            int i, j;
            elem[rank - 1]++;
            i = rank - 1;
            if (i >= 0)
                for (j = i - 1; i >= 0; i--, j--)
                {
                    if (elem[i] >= dims[i])
                    {
                        if (j >= 0) elem[j]++;
                        elem[i] = 0;
                    }
                }
        }
    }

    internal static unsafe void _CheckHandle(string desc, tagGCHANDLE* handle)
    {
    }

    /// <summary>
    /// The handle points at memory holding the GCHandle value as a 64-bit integer. An invalid
    /// handle, a freed GCHandle, or any exception while reading yields null instead of throwing.
    /// </summary>
    internal static unsafe object GetSavedObject(tagGCHANDLE* i)
    {
        object t = null;
        try
        {
            if (IsValidHandle(i))
            {
                var h = (GCHandle)(IntPtr)(*(long*)i);
                t = h.Target;
            }
        }
        catch (Exception ex)
        {
            // ignore!
        }

        return t;
    }

    internal static unsafe void _DumpObjectsToPocket(void* vdyalog, void* lp)
    {
        CreateDumpObjectsPocket(vdyalog, lp, 0);
    }

    /// <summary>
    /// Memory comes from the process heap, so it must be released with ProcessFree and not with the
    /// managed allocators.
    /// </summary>
    internal static unsafe void* ProcessAlloc(ulong size)
    {
        return HeapAlloc(GetProcessHeap(), 8, size);
    }

    internal static unsafe void ProcessFree(void* ptr)
    {
        HeapFree(GetProcessHeap(), 0, ptr);
    }

    internal static unsafe tagGCHANDLE* AllocGCHandle()
    {
        return (tagGCHANDLE*)HeapAlloc(GetProcessHeap(), 8, 72ul);
    }

    /// <summary>
    /// A Normal GCHandle keeps the object alive until the handle is destroyed, for example through
    /// DeleteSavedObject.
    /// </summary>
    internal static unsafe tagGCHANDLE* SaveObject(object @object)
    {
        return DoSaveObject(@object, GCHandleType.Normal);
    }

    internal static unsafe object DeleteSavedObject(tagGCHANDLE* handle)
    {
        // The target must be read before DestroyHandle frees the handle, so the caller still
        // receives the object.
        var obj = GetSavedObject(handle);
        DestroyHandle(handle);
        return obj;
    }

    internal static unsafe uint IsAllocated(tagGCHANDLE* i)
    {
        // The result stays 1 for any handle that fails IsValidHandle. For a valid handle it is 1
        // only when the GCHandle is allocated and its target is non-null, 0 otherwise, and all
        // ones if reading it throws.
        uint valid = 1;
        if (IsValidHandle(i))
        {
            try
            {
                var h = (GCHandle)(IntPtr)(*(long*)i);
                valid = h.IsAllocated && (null != h.Target) ? (uint)1 : 0;
            }
            catch (Exception ex)
            {
                // ignore!
                valid = ~(uint)0;
            }
        }

        return valid;
    }

    internal static unsafe int _SameReference(tagGCHANDLE* id1, tagGCHANDLE* id2)
    {
        try
        {
            var o1 = GetSavedObject(id1);
            var o2 = GetSavedObject(id2);
            // Returns 1 only when both handles resolve to the very same object. Two unresolved
            // handles give 0, not 1.
            if ((null != o1) && (null != o2))
            {
                return object.ReferenceEquals(o1, o2) ? 1 : 0;
            }

            return 0;
        }
        catch (Exception ex)
        {
            // ignore
        }

        return 0; // false;
    }

    internal static unsafe void AVtoW3(sDyalogInterfaces* sdyalog, char* cp, ulong len)
    {
    }

    internal static unsafe void W3toAV(sDyalogInterfaces* sdyalog, char* cp, ulong len)
    {
    }

    internal static unsafe int ReadAssembly(sDyalogInterfaces* sdyalog, Assembly Ass)
    {
        return new MetadataReader(sdyalog).ReadAssembly(Ass);
    }

    // exposed to the interpreter.
    // Read the Assembly & Current Type for Member Information for Type <type>.
    internal static unsafe int ReadMetadata(sDyalogInterfaces* sdyalog, Type t)
    {
        // Reads the metadata of the whole assembly that contains t and returns the reader's count.
        // It returns 0 when the module or assembly is missing.
        var nn = 0;
        var m = t.Module;
        if (m is not null)
        {
            var a = m.Assembly;
            if (a is not null)
            {
                nn = new MetadataReader(sdyalog).ReadAssembly(a);
            }
        }

        return nn;
    }

    /// <summary>
    /// exposed to the interpreter.
    /// Read the Assembly & Current Type for Member Information for all Types, in all assemblies in the AppDomain
    /// </summary>
    internal static unsafe int _ListAllMetaData(sDyalogInterfaces* sdyalog)
    {
        int n, i;
        n = 0;
        var aa = AppDomain.CurrentDomain.GetAssemblies();
        // A fresh MetadataReader is used for each loaded assembly, and their counts are summed.
        for (i = 0; i < aa.Length; i++)
        {
            var a = aa[i];
            var mtr = new MetadataReader(sdyalog);
            n += mtr.ReadAssembly(a);
        }

        return n;
    }

    internal static unsafe int _InstallMetaDataForType(sDyalogInterfaces* sdyalog, string type)
    {
        var count = 0;
        // Type.GetType resolves assembly-qualified names, or plain names found in the calling
        // assembly or mscorlib. When no type is found, 0 is returned.
        var t = Type.GetType(type);

        if (t is not null)
        {
            count = ReadMetadata(sdyalog, t);
        }

        return count;
    }

    internal static string LastName(string FullName)
    {
        // For example, "System.Collections.ArrayList" gives "ArrayList". A name with no dot is
        // returned whole.
        var parts = FullName.Split(new[] { '.' });
        return parts[parts.Length - 1];
    }

    // a special variant of AllocAndInitSDyalog, for those
    // that use DLLs to call dotnet. It is currently called from
    // Setup_API, and inits the sdyalog->.. elements for apl to call
    // dotnet
    internal static unsafe void* AllocAndInitSDyalogForDLL(HINSTANCE__* hDll)
    {
        return AllocAndInitSDyalogForDLL(hDll, null);
    }

    /// <summary>
    /// Interlocked.Read makes the 64-bit counters read atomically even in a 32-bit process.
    /// </summary>
    internal static long ToDyalogCreateCount() => Interlocked.Read(ref ToDyalog.CreateCount);
    internal static long ToDyalogDisposeCount() => Interlocked.Read(ref ToDyalog.DisposeCount);
    internal static unsafe sDyalogInterfaces* ToDyalog_InterfacesFromObject(object obj) => ToDyalog.InterfacesFromObject(obj);

    internal static unsafe tagGCHANDLE* _NewWorkspace(sDyalogInterfaces* sdyalog, WORKSPACEINFO* info, long ptrs)
    {
        tagGCHANDLE* h = null;
        try
        {
            // Any constructor failure is displayed and a null handle is returned.
            h = SaveObject(new DyalogWorkspace(sdyalog, info, ptrs));
        }
        catch (Exception ex)
        {
            _DisplayException(sdyalog, ex, 0);
        }

        return h;
    }

    internal static unsafe int _EmitFunction(tagGCHANDLE* ws, tagGCHANDLE* ns, char* name, LOCALP* Info)
    {
        // The ! only silences the nullable warning; a handle holding another type still yields
        // null here. The functions always return 1.
        var nns = (GetSavedObject(ns) as DyalogNamespace)!;
        var oows = (GetSavedObject(ws) as DyalogWorkspace)!;

        nns.EmitFunctionOverloads(oows._NamespaceDictionary, name, Info);
        return 1;
    }

    internal static unsafe int _EmitField(tagGCHANDLE* ws, tagGCHANDLE* ns, NETFIELDINFO* fld)
    {
        var nns = (GetSavedObject(ns) as DyalogNamespace)!;
        var oows = (GetSavedObject(ws) as DyalogWorkspace)!;

        nns.EmitField(oows._NamespaceDictionary, fld);
        return 1;
    }

    internal static unsafe int _EmitEvent(tagGCHANDLE* ws, tagGCHANDLE* ns, LOCALP* @event)
    {
        var nns = (GetSavedObject(ns) as DyalogNamespace)!;
        var oows = (GetSavedObject(ws) as DyalogWorkspace)!;

        nns.EmitEvent(oows._NamespaceDictionary, @event);
        return 1;
    }

    internal static unsafe Type _GetTypeBuilder(tagGCHANDLE* hEmit)
    {
        return (GetSavedObject(hEmit) as DyalogNamespace)!._TypeBuilder;
    }

    internal static AssemblyBuilder dynAssembly()
    {
        return DyalogDelegateAssembly.GetAssembly();
    }

    internal static Type FindType(Assembly assembly, string Name)
    {
        int i;
        // Returns the first type whose simple Name matches exactly and case-sensitively. The
        // namespace is ignored, so among same-named types the first one listed wins.
        var tts = assembly.GetTypes();
        for (i = 0; i < tts.Length; i++)
        {
            if (0 == string.Compare(tts[i].Name, Name))
                return tts[i];
        }

        return null;
    }

    /// <summary>
    /// Emits a seven-argument constructor (IntPtr, IntPtr, int, int, string, object, object) for a
    /// generated delegate type. In IL, argument 0 is this and the declared parameters are arguments
    /// 1 to 7.
    /// </summary>
    internal static void _CreateDelegateConstructor(TypeBuilder tBuilder, FieldBuilder[] fields)
    {
        Type[] constructorParms =
        {
      typeof(IntPtr),
      typeof(IntPtr),
      typeof(int),
      typeof(int),
      typeof(string),
      typeof(object),
      typeof(object)
    };
        var cb = TypeBuilder_DefineConstructor(tBuilder, constructorParms);
        var cbGenerator = cb.GetILGenerator();

        Type toDyalogType = typeof(ToDyalog);
        var cons = toDyalogType.GetConstructor(new Type[] {
                                                                    typeof(IntPtr),
                                                                    typeof(IntPtr),
                                                                    typeof(int),
                                                                    typeof(int),
                                                                    typeof(object)});
        // this is pushed first so that it sits beneath the new ToDyalog object for the Stfld
        // below. ToDyalog is built from arguments 1 to 3, a constant 0 in place of the fourth int,
        // and argument 7.
        cbGenerator.Emit(OpCodes.Ldarg_0);
        cbGenerator.Emit(OpCodes.Ldarg_1);
        cbGenerator.Emit(OpCodes.Ldarg_2);
        cbGenerator.Emit(OpCodes.Ldarg_3);
        cbGenerator.Emit(OpCodes.Ldc_I4, 0);
        cbGenerator.Emit(OpCodes.Ldarg, (short)7);
        cbGenerator.Emit(OpCodes.Newobj, cons);
        cbGenerator.Emit(OpCodes.Stfld, fields[0]);


        cbGenerator.Emit(OpCodes.Ldarg_0);
        // The second int parameter (argument 4) goes to fields[1], and is not passed to ToDyalog.
        cbGenerator.Emit(OpCodes.Ldarg, (short)4);
        cbGenerator.Emit(OpCodes.Stfld, fields[1]);

        cbGenerator.Emit(OpCodes.Ldarg_0);
        cbGenerator.Emit(OpCodes.Ldarg, (short)5);
        cbGenerator.Emit(OpCodes.Stfld, fields[2]);

        cbGenerator.Emit(OpCodes.Ldarg_0);
        cbGenerator.Emit(OpCodes.Ldarg, (short)6);
        // Argument 6 is stored in fields[4], and fields[3] is never assigned by this constructor.
        cbGenerator.Emit(OpCodes.Stfld, fields[4]);

        cbGenerator.Emit(OpCodes.Ldarg_0);
        // Argument 7 is stored as well, so the same object reaches both ToDyalog and fields[5].
        cbGenerator.Emit(OpCodes.Ldarg, (short)7);
        cbGenerator.Emit(OpCodes.Stfld, fields[5]);

        cbGenerator.Emit(OpCodes.Ret);
    }
}
