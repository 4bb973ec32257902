/*
 * Bridges interpreter calls into .NET reflection. Handles passed in are resolved with
 * GetSavedObject, reflection finds constructors, fields, properties, methods, types and
 * namespaces, and results go back either as new handles from SaveObject or as 64-bit values
 * written through LOCALP pointers by ObjectToPock and StringToPock. Most exceptions are caught at
 * this boundary: field access hands them to SetRequestException when a ThreadMap is present and to
 * ReturnException otherwise, while lookups swallow them and return null, 0 or false.
 * _LoadAssemblies gathers assemblies into an AssemblyCache that the type and namespace lookups
 * then query, and _InitBridge and BinAppDomain create and unload separate application domains.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Remoting;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TelsalinNet;
using Telsalin;


internal partial class Module1 {
  /// <summary>
  /// Walks the InnerException chain from the outermost exception inward and returns the first
  /// match: 32774 if a message contains "DEBUG CUTSTACK", 32775 if it contains "DEBUG RESET", or
  /// the en field of a DyalogErrorException. On each link the message tests run before the type
  /// test, so a marker in an outer message wins over an error number deeper down. Null input, or no
  /// match anywhere, gives 0.
  /// </summary>
  internal static Int32 MapExceptionToError(Exception e) {
    if (e != null)
      do {
        if (e.Message.Contains("DEBUG CUTSTACK"))
          return 32774;
        else if (e.Message.Contains("DEBUG RESET"))
          return 32775;
        else if (e is DyalogErrorException)
          return (e as DyalogErrorException).en;
        e = e.InnerException;
      } while (e != null);
    return 0;
  }

  /// <summary>
  /// Returns 1 only for the two marker codes 32774 and 32775; an error number from the exception
  /// type, or no match at all, gives 0.
  /// </summary>
  internal static Int32 IsCutbackException(Exception e) {
    Int32 en = MapExceptionToError(e);
    switch (en) {
      case 32774:
      case 32775:
        return 1;
    }
    return 0;
  }

  /// <summary>
  /// Unwraps exactly one level: when Utils.IsTargetInvocationException says e wraps another
  /// exception, the inner one is returned, so callers see the invoked member's own error rather
  /// than the reflection wrapper. e must not be null.
  /// </summary>
  internal static Exception GetInnerException(Exception e) {
    if (e.InnerException != null)
      if (Utils.IsTargetInvocationException(e))
        e = e.InnerException;
    return e;
  }

  /// <summary>
  /// Copies s into newly allocated unmanaged memory as null-terminated UTF-16; the caller owns the
  /// block and must release it with FreeHGlobal.
  /// </summary>
  internal unsafe static Char* StringToHGlobal(String s) {
    return (Char*)Marshal.StringToHGlobalUni(s);
  }
  internal unsafe static void FreeHGlobal(Char* gp) {
    IntPtr ip = new IntPtr(gp);
    Marshal.FreeHGlobal(ip);
  }

  /// <summary>
  /// Returns 1 when t is System.Delegate or derives from it, found by walking BaseType to the root;
  /// a null type gives 0.
  /// </summary>
  internal static Int32 IsDelegate(Type t) {
    Type dt = typeof(Delegate);
    if (t != null)
      do {
        if (t.Equals(dt))
          return 1;
        t = t.BaseType;
      } while (t != null);
    return 0;
  }

  /// <summary>
  /// Always sets *flags to 1, then returns a handle to the public constructors, or null when the
  /// handle yields no type or the type has no public constructors.
  /// </summary>
  internal unsafe static tagGCHANDLE *_GetConstructors(tagGCHANDLE *type, Int32 *flags) {
    Type t = (Type)GetSavedObject(type);
    tagGCHANDLE *oh = null;

    *flags = 1;

    if (t != null) {
      ConstructorInfo[] ci = t.GetConstructors();
      if (ci != null && ci.Length != 0)
        oh = SaveObject(ci);
    }
    return oh;
  }

  /// <summary>
  /// Constructs an instance of a type given either by a saved Type handle or, when type is null, by
  /// name through the assembly cache ac. Delegate types are built by CreateDelegate only when
  /// _IsFunction accepts the 64-bit value in args; otherwise a status line is printed and result
  /// stays null. Other types go through FindMatch to pick a public constructor that fits args, and
  /// CoerceParameters converts the arguments before Invoke. Exceptions are recorded with
  /// SetRequestException only when map is given, and null is returned.
  /// </summary>
  internal unsafe static tagGCHANDLE *_Load(sDyalogInterfaces * sdyalog, tagGCHANDLE * ac, Char * name, tagGCHANDLE * type,
    LOCALP * args, ThreadMap * map) {
    Type t;
    Object result = null;
    tagGCHANDLE *oh = null;

    if (type != null) {
      t = (Type)GetSavedObject(type);
    } else {
      t = _IsType(ac, name);
    }
    if (t != null) {
      ConstructorInfo[] ci;
      ConstructorInfo rx;
      Object[] parms;
      try {
        if (IsDelegate(t) != 0) {
          if (_IsFunction(*(Int64 *)args) != null) {
            result = CreateDelegate(sdyalog, t, args);
          } else {
            OutputStatusString(sdyalog, 0, "Delegate constructor requires []OR of a defined function", StatusOutputSource.SessionDebug);
          }
        } else {
          rx = null;
          ci = t.GetConstructors();
          // When no constructor fits, rx is null and SaveObject is still called with the null
          // result.
          rx = (ConstructorInfo)FindMatch(sdyalog, ci, args, FindFlags.Constructor, null);
          if (rx != null) {
            parms = CoerceParameters(sdyalog, rx, args);
            result = rx.Invoke(parms);
          }
        }
        oh = SaveObject(result);
      } catch (Exception e) {
        e = GetInnerException(e);
        if (map != null) {
          SetRequestException(map, e);
        }
      }
    }
    return oh;
  }

  /// <summary>
  /// A saved Type handle takes priority over the object's runtime type, so callers can work through
  /// a declared type; with neither, null is returned.
  /// </summary>
  internal unsafe static Type GetSavedType(Object o, tagGCHANDLE *type) {
    Type t = null;

    if (type != null) {
      t = (Type)GetSavedObject(type);
    } else {
      if (o != null)
        t = o.GetType();
    }
    return t;
  }

  /// <summary>
  /// Copies s into buf through a temporary unmanaged copy that is freed after gstrcpy; buf must
  /// have room for s and its terminator.
  /// </summary>
  internal unsafe static void StringToBuf(String s, Char *buf) {
    Char *cp = StringToHGlobal(s);
    gstrcpy(buf, cp);
    FreeHGlobal(cp);
  }
  [return: MarshalAs(UnmanagedType.U1)]
  internal static Boolean ReturnsValue(MethodInfo method) { return method.ReturnType != typeof(void); }
  /// <summary>
  /// Constructors are MethodBase but not MethodInfo, so they always count as returning no value.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static Boolean MethodReturnsValue(MethodBase mb) { return mb is MethodInfo && ReturnsValue((MethodInfo)mb); }

  /// <summary>
  /// Decides whether a method result stays a .NET object instead of being converted. Arrays are
  /// kept as objects only when produced by System.Array's CreateInstance or ByRef.ToStringVector;
  /// any other array gives 0. For a non-array result of a method declared to return an interface,
  /// the flag is set and *trslt receives a handle to that interface type; in every other case
  /// *trslt is null.
  /// </summary>
  internal unsafe static MethodFlags should_save_as_object(Object result, MethodInfo method, tagGCHANDLE** trslt) {
    MethodFlags rv = 0;

    *trslt = null;

    if (Utils.ObjectIsArray(result)) {
      if (String.Equals(method.Name, "CreateInstance") && Utils.Type_IsSystemArray(method.ReflectedType))
        rv = MethodFlags.MF_SAVE_AS_OBJECT;
      else if (String.Equals(method.Name, "ToStringVector") && method.ReflectedType == typeof(ByRef))
        rv = MethodFlags.MF_SAVE_AS_OBJECT;
      return rv;
    }
    else if (method.ReturnType.IsInterface) {
      rv = MethodFlags.MF_SAVE_AS_OBJECT;
      *trslt = SaveObject(method.ReturnType);
    }
    return rv;
  }

  /// <summary>
  /// Checks each type from the object's runtime type up the BaseType chain, stopping before stop or
  /// at the root, for a method named "$BASE" plus the method's name. bmeth is overwritten on each
  /// hit, so the match closest to stop wins: with runtime type C : B : A and stop A, C then B are
  /// checked, and if both define $BASEFoo, B's is used. method is unchanged when nothing is found.
  /// </summary>
  internal static void ResolveBaseReference(Object obj, Type stop, ref MethodBase method) {
    Type otype;
    MethodBase bmeth = null;
    MethodBase tmeth;
    String bname = "$BASE" + method.Name;

    otype = obj.GetType();
    if (otype != null) {
      while (otype != stop) {
        tmeth = otype.GetMethod(bname);
        if (tmeth != null) 
          bmeth = tmeth;
        otype = otype.BaseType;
        if (otype == null) break;
      }
    }
    if (bmeth != null)
      method = bmeth;
  }

  /// <summary>
  /// Resolves the target with GetMethodMatchMethod and forwards to the overload taking an explicit
  /// method.
  /// </summary>
  internal unsafe static Int32 _InvokeMethodMatch(sDyalogInterfaces * sdyalog, NET_FROM_APL * from_apl) {
    MethodBase method = GetMethodMatchMethod(from_apl);
    return _InvokeMethodMatch(sdyalog, from_apl, method);
  }

  /// <summary>
  /// Returns the Name of the first member in a saved member array, or null when the handle yields
  /// null or anything throws, such as an empty array.
  /// </summary>
  internal unsafe static String MethodName(tagGCHANDLE * methods) {
    Object obj;

    try {
      obj = GetSavedObject(methods);
      if (obj != null) {
        return ((MemberInfo[])obj)[0].Name;
      }
    } catch (Exception) {
    }
    return null;
  }

  /// <summary>
  /// Reads the first field in the saved member list (from _IsMember) from the object behind handle, which may be
  /// null for a static field, and writes the converted value into args. With a ThreadMap, a thread
  /// abort goes to SyncAbortThread, any other exception is recorded with SetRequestException, and 0
  /// is still returned; without one, ReturnException's code is returned.
  /// </summary>
  internal unsafe static Int32 _GetField(sDyalogInterfaces * sdyalog, tagGCHANDLE * handle, tagGCHANDLE * method, LOCALP * args, ThreadMap * map) {
    Object obj = GetSavedObject(handle);
    FieldInfo[] fi;
    Object result;


    try {
      fi = Array.ConvertAll((MemberInfo[])GetSavedObject(method), m => (FieldInfo)m);
      result = fi[0].GetValue(obj);
      *(Int64 *)args = (Int64)ObjectToPock(sdyalog, result);
    } catch (Exception e) {
      e = GetInnerException(e);
      if (map != null) {
        if (Utils.IsThreadAbortException(e)) {
          SyncAbortThread(sdyalog, map);
        } else {
          SetRequestException(map, e);
        }
      } else {
        return ReturnException(sdyalog, e);
      }
    }
    return 0;
  }

  /// <summary>
  /// Counterpart of _GetField: PockToType converts the 64-bit value in args to the field's declared
  /// type before assignment. The conversion is inside the try, so a value that cannot be converted
  /// takes the same error path as a failing SetValue.
  /// </summary>
  internal unsafe static Int32 _SetField(sDyalogInterfaces * sdyalog, tagGCHANDLE * handle, tagGCHANDLE * method, LOCALP * args, ThreadMap * map) {
    FieldInfo[] fi;


    try {
      Object obj = GetSavedObject(handle);
      fi = Array.ConvertAll((MemberInfo[])GetSavedObject(method), m => (FieldInfo)m);
      Int64 arg = *(Int64 *)args;
      Object value = PockToType(sdyalog, arg, -1, fi[0].FieldType);
      fi[0].SetValue(obj, value);
    } catch (Exception e) {
      e = GetInnerException(e);
      if (map != null) {
        if (Utils.IsThreadAbortException(e)) {
          SyncAbortThread(sdyalog, map);
        } else {
          SetRequestException(map, e);
        }
      }
      else {
        return ReturnException(sdyalog, e);
      }
    }
    return 0;
  }

  /// <summary>
  /// Returns the methods of t whose name equals name under Type.FilterName and that pass the
  /// binding flags, as a MethodInfo array.
  /// </summary>
  internal static MethodInfo[] FindMethods(Type t, BindingFlags binding, String name) {
    Int32 i;
    MemberInfo[] mi = t.FindMembers(MemberTypes.Method, binding, Type.FilterName, name);
    MethodInfo[] rv = new MethodInfo[mi.Length];

    for (i = 0; i < mi.Length; i++)
      rv[i] = mi[i] as MethodInfo;
    return rv;
  }

  /// <summary>
  /// Two passes over the public static and instance methods named which: the first counts those
  /// whose return type equals target so the array is sized exactly, the second fills it. For
  /// example, three op_Explicit overloads returning int, long and int, with target int, give an
  /// array of two.
  /// </summary>
  internal static MethodInfo[] FindTypeCasts(String which, Type t, Type target) {
    MethodInfo[] mi = FindMethods(t, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, which);
    Int32 i, k, j = 0;

    for (i = 0; i < mi.Length; i++)
      if (mi[i].ReturnType.Equals(target))
        j++;

    MethodInfo[] mr = new MethodInfo[j];
    for (j = k = 0; j < mi.Length; j++)
      if (mi[j].ReturnType.Equals(target))
        mr[k++] = mi[j];

    return mr;
  }

  internal static MethodInfo[] FindExplicits(Type t, Type target) { return FindTypeCasts("op_Explicit", t, target); }
  /// <summary>
  /// Only op_Implicit operators that return t itself, that is, conversions into t.
  /// </summary>
  internal static MethodInfo[] GetOpImplicits(Type t) { return FindTypeCasts("op_Implicit", t, t); }

  /// <summary>
  /// Returns the number of public instance events named exactly name; nonzero means the name is an
  /// event.
  /// </summary>
  internal unsafe static Int32 _IsEvent(Type t, Char *name) {
    String tname = new String(name);
    MemberInfo[] mi = t.FindMembers(MemberTypes.Event, BindingFlags.Instance | BindingFlags.Public, Type.FilterName, tname);
    return mi.Length;
  }

  /// <summary>
  /// Removes inherited duplicates. Each entry not declared on t is nulled when another non-null
  /// entry has the same ToString text, and count drops by one; the survivors are then packed in
  /// order into an array of exactly count elements. For example, if both t and its base class
  /// supply "Void Foo()", the base entry goes and one element remains.
  /// </summary>
  internal static MemberInfo[] CheckBaseClasses(Type t, MemberInfo[] mInfo) {
    Int32 i, j, count;
    MemberInfo mmi;
    MemberInfo[] MiStuff;
    MemberInfo m, mm;

    for (i = 0, count = mInfo.Length; i < mInfo.Length; i++) {
      mm = mInfo[i];
      if (mm != null &&!(mm.DeclaringType.Equals(t))) {
        for (j = 0; j < mInfo.Length; j++) {
          if (i != j) {
            m = mInfo[j];
            if (m != null && mInfo[i] != null) {
              if (0 == String.Compare(mInfo[i].ToString(), m.ToString())) {
                MemberInfo mk = mInfo[i];
                mInfo[j].DeclaringType.IsSubclassOf(mk.DeclaringType);

                mInfo[i] = null;
                count--;
              }
            }
          }
        }
      }
    }

    MiStuff = new MemberInfo[count];
    for (i = j = 0; i < mInfo.Length; i++) {
      mmi = mInfo[i];
      if (mmi != null) {
        MiStuff[j++] = mmi;
      }
    }

    return MiStuff;
  }

  /// <summary>
  /// Nulls in place each internal method whose declaring type lives in another assembly than t.
  /// Other member kinds are untouched, and the array keeps its length, so callers must skip null
  /// entries.
  /// </summary>
  internal static void CheckAssemblyAccess(Type t, MemberInfo[] info) {
    Int32 i;

    for (i = 0; i < info.Length; i++) {
      if (info[i].MemberType == MemberTypes.Method) {
        MethodInfo mmi = info[i] as MethodInfo;
        if (mmi.IsAssembly && (!(t.Assembly.Equals(mmi.DeclaringType.Assembly)))) {
          info[i] = null;
        }
      }
    }
  }
  /// <summary>
  /// Classifies name as a member of t and returns 3 for a method, or an indexed property exposed
  /// through its accessors, 2 for a plain property, 1 for a field, 10 for a nested type, and 0 for
  /// no match or any exception. A method outranks properties and fields found anywhere in the list.
  /// *syn gets bit 32 for methods and fields, and bit 4 for a method with parameters, a generic
  /// method, the name BaseConstructor or an indexed property. When lst is given, *lst receives the
  /// matches.
  /// </summary>
  internal unsafe static Int32 _IsMember(Type t, Object o, Char * name, Int32 * syn, tagGCHANDLE ** lst, Int32 flags) {
    BindingFlags binding;
    Int32 rv = 0;


    if (lst != null)
      *lst = null;

    *syn = 0;
    try {
      MemberInfo[] mi;
      MemberInfo m;
      Int32 c;
      Int32 j;

      MethodInfo mti;
      ParameterInfo[] pi;
      PropertyInfo p;

      String tname = new String(name);
      binding = BindingFlags.Default;

      // Public statics are always searched; flag 8 adds public instance members even without an
      // object, and flag 4 adds non-public members.
      binding = BindingFlags.Static | BindingFlags.Public;
      binding |= ((flags & 8) == 0) ? BindingFlags.Default : (BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);

      if ((flags & 4) != 0)
        binding |= BindingFlags.NonPublic;

      // With an object, instance members are included; without one, FlattenHierarchy adds public
      // and protected statics from base classes.
      if (o != null) {
        binding |= BindingFlags.Instance;
      } else {
        binding |= BindingFlags.FlattenHierarchy;
      }

      mi = null;
      m = null;
      mti = null;
      p = null;
      pi = null;

      mi = t.FindMembers(MemberTypes.Field | MemberTypes.Method | MemberTypes.Property, binding, Type.FilterName, tname);


      // An interface type may not declare the member itself, so the search is retried on the
      // object's runtime class.
      if (o != null) {
        if (t.IsInterface && mi.Length == 0) {
          t = o.GetType();
          mi = t.FindMembers(MemberTypes.Field | MemberTypes.Method | MemberTypes.Property, binding, Type.FilterName, tname);
        }
      }

      // With non-public members included, other assemblies' internal methods are nulled, which is
      // why the loop skips null entries.
      if ((binding & BindingFlags.NonPublic) != 0) {
        CheckAssemblyAccess(t, mi);
      }

      c = mi.Length;
      for (j = 0; j < c; j++) {
        m = mi[j];
        if (m != null) {
          if (m.MemberType == MemberTypes.Method) {
            mti = m as MethodInfo;
            // Flag 1 replaces an override with its first declaration in the hierarchy before the
            // parameters are examined.
            if ((flags & 1) != 0) {
              mti = mti.GetBaseDefinition();
            }

            pi = mti.GetParameters();
            *syn |= 32;

            if (0 == String.Compare("BaseConstructor", tname))
              *syn |= 4;

            if (pi.Length != 0)
              *syn |= 4;
            
            if (mti.IsGenericMethod)
            {
              *syn |= 4;
            }
            rv = 3;
            continue;
          }
          if (m.MemberType == MemberTypes.Property) {
            p = m as PropertyInfo;
            pi = p.GetIndexParameters();
            // Unless flag 2 is set, an indexed property is replaced in the list by its getter, and
            // any setter is appended. c grows, so the appended setter is visited as a method too.
            if (pi.Length != 0) {
              MethodInfo setter = null;

              MemberInfo[] narr;
              Int32 len;

              *syn |= 4;
              if ((flags & 2) == 0) {
                rv = 3;
                mi[j] = p.GetGetMethod(true);
                setter = p.GetSetMethod(true);

                if (setter != null) {
                  len = c + 1;
                  narr = new MemberInfo[len];
                  Array.Copy(mi, narr, c);
                  narr[c] = setter;
                  c = len;
                  mi = narr;
                }
                continue;
              }
            }
            // A plain property, or an indexed one when flag 2 is set, scores 2 unless a method
            // already scored 3.
            if (rv < 3)
              rv = 2;
          }
          if (m.MemberType == MemberTypes.Field) {
            rv = rv >= 3 ? rv : 1;
            *syn |= 32;
          }
        }
      }

      // Nested types are only looked up when nothing else matched; *lst then holds SaveObject of
      // the nested type, which is null when there is none.
      if (rv != 0) {
        if (lst != null)
          *lst = SaveObject(mi);
      } else {
        Type tnest = null;
        tnest = t.GetNestedType(tname);
        rv = tnest != null ? 10 : rv;
        if (lst != null)
          *lst = SaveObject(tnest);
      }

      return rv;
    } catch (Exception) {
    }
    return rv;
  }

  /// <summary>
  /// Reads the property named by Utils.FindDefaultProperty from o and writes its converted value
  /// into lp. If there is no default property, no public property by that name, or the getter
  /// throws, lp is left unchanged and nothing is reported.
  /// </summary>
  internal unsafe static void _GetDefaultProperty(sDyalogInterfaces * sdyalog, Object o, Type t, LOCALP * lp) {
    String name = Utils.FindDefaultProperty(t);
    PropertyInfo pi;

    try {
      if (name != null) {
        pi = t.GetProperty(name);
        if (pi != null) {
          Object result = pi.GetValue(o, null);
          *(Int64 *)lp = (Int64)ObjectToPock(sdyalog, result);
        }
      }
    } catch (Exception) {
    }
  }

  /// <summary>
  /// Converts the value in lp with PockToObject and assigns it to o's default property; as with the
  /// getter, every failure is ignored.
  /// </summary>
  internal unsafe static void _SetDefaultProperty(sDyalogInterfaces * sdyalog, Object o, Type t, LOCALP * lp) {
    String name = Utils.FindDefaultProperty(t);
    PropertyInfo pi;

    try {
      if (name != null) {
        pi = t.GetProperty(name);
        if (pi != null) {
          Object value = PockToObject(sdyalog, *(Int64 *)lp);
          pi.SetValue(o, value, null);
        }
      }
    } catch (Exception) {
    }
  }

  /// <summary>
  /// With a name, creates an application domain of that name with MyComputer zone evidence, creates
  /// the named wrapper type from this assembly inside it, calls its thunk getter and SetHostSDyalog
  /// by name through reflection, and stores the domain handle in *idomain. Without a name,
  /// AppDomainThunks.Thunks of the current domain is used. The bridge is returned through
  /// Convert.ToInt64, or 0 when it is null or creation failed, in which case the exception chain is
  /// displayed.
  /// </summary>
  internal unsafe static Int64 _InitBridge(sDyalogInterfaces * sdyalog, Char * name, tagGCHANDLE **idomain) {
    Object bridge = null;
    try {
      if (name != null) {
        AppDomain domain;
        Evidence e = new Evidence();
        e.AddHost(new Zone(SecurityZone.MyComputer));
        domain = AppDomain.CreateDomain(new String(name), e);
        Object tbridge = domain.CreateInstanceAndUnwrap(Assembly.GetExecutingAssembly().FullName, "ToDyalogDelegatesWrapper");
        bridge = tbridge.GetType().GetMethod("GetThunksAndStick").Invoke(tbridge, Utils.EmptyObjectArray);
        tbridge.GetType().GetMethod("SetHostSDyalog", new Type[] { typeof(IntPtr) }).Invoke(tbridge, new Object[]{(IntPtr)sdyalog});
        *idomain = SaveObject(domain);
      } else 
        bridge = AppDomainThunks.Thunks;
    } catch (Exception e) {
      _DisplayException(sdyalog, e, 0);
    }
    return bridge != null ? Convert.ToInt64(bridge) : 0;
  }

  /// <summary>
  /// Takes the interface pointer as a plain Int64 and casts it back before delegating.
  /// </summary>
  internal unsafe static Int64 InitBridge(Int64 sdyalog, Char * name, tagGCHANDLE ** idomain) { return _InitBridge((sDyalogInterfaces*)sdyalog, name, idomain); }

  /// <summary>
  /// Ends the whole process with exit code n; nothing after this call runs.
  /// </summary>
  internal static void _ExitApplication(Int32 n) {
    System.Environment.Exit(n);
  }

  internal static void ExitApplication(Int32 n) {
    _ExitApplication(n);
  }

  /// <summary>
  /// Unloads the domain behind *domain and returns 1, or 0 when *domain is null or unloading
  /// throws. Only a nonzero del destroys the handle and clears *domain; otherwise the handle still
  /// refers to the unloaded domain.
  /// </summary>
  internal unsafe static Int32 BinAppDomain(Int32 *sdyalog, tagGCHANDLE **domain, Int32 del) {
#region Win32BinAppDomain
    Int32 success = 0;

    if (*domain != null) {
      try {
        AppDomain.Unload((AppDomain)GetSavedObject(*domain));
        if (del != 0) {
          DestroyHandle(*domain);
          *domain = null;
        }
        success = 1;
      } catch (Exception e) { e.ToString(); ;
      }
    }
    return success;
#endregion

  }

  /// <summary>
  /// Returns the Id of the saved application domain, or -1 for a null handle or any failure.
  /// </summary>
  internal unsafe static Int32 GetAppDomainID(Int32 *sdyalog, tagGCHANDLE *domain) {
#region Win32GetAppDomainID
    Int32 rv = -1;

    if (domain != null) {
      try {
        rv = ((AppDomain)GetSavedObject(domain)).Id;
      } catch (Exception) {
      }
    }
    return rv;
#endregion Win32GetAppDomainID
  }

  internal static Type _IsType(AssemblyCache ac, String s) {
    return ac.GetType(s);
  }
  /// <summary>
  /// A null handle, an empty name or any exception, such as a handle that does not hold an
  /// AssemblyCache, yields null.
  /// </summary>
  internal unsafe static Type _IsType(tagGCHANDLE *ac, String s) {
    try {
      if (ac != null && s.Length != 0)
        return _IsType((AssemblyCache)GetSavedObject(ac), s);
    } catch (Exception) {
    }
    return null;
  }

  internal unsafe static Type _IsType(AssemblyCache ac, Char * cp) {
    String s = new String(cp);
    return _IsType(ac, s);
  }
  /// <summary>
  /// Converts the null-terminated UTF-16 name from native code to a string before the lookup.
  /// </summary>
  internal unsafe static Type _IsType(tagGCHANDLE *ac, Char * cp) {
    String s = new String(cp);
    return _IsType(ac, s);
  }

  /// <summary>
  /// Writes the text of the saved object into lp, preferring a parameterless ToString found on the
  /// saved type and otherwise calling Object.ToString on o. On any exception the message, unwrapped
  /// from a reflection wrapper, is written instead, so the call always returns 0.
  /// </summary>
  internal unsafe static Int32 _doToString(sDyalogInterfaces *sdyalog, tagGCHANDLE *handle, tagGCHANDLE *type, LOCALP *lp) {
    try {
      String str;
      Object o = GetSavedObject(handle);
      Type t = GetSavedType(o, type);
      MethodInfo methodInfo;

      str = null;
      methodInfo = t.GetMethod("ToString", Utils.EmptyTypeArray);
      if (methodInfo != null)
        str = methodInfo.Invoke(o, null) as String;
      else
        str = o.ToString();

      *(Int64 *)lp = (Int64)StringToPock(sdyalog, str);
    } catch (Exception e) {
      *(Int64 *)lp = (Int64)StringToPock(sdyalog, GetInnerException(e).Message);
    }
    return 0;
  }

  /// <summary>
  /// Converts the message, stack and source strings with AVToString and wraps them, the error
  /// number and an optional saved inner exception into a new exception, returning its handle.
  /// </summary>
  internal unsafe static tagGCHANDLE *_CreateDyalogException(Int32 error, Char * msg, Char * stack, Char * source, tagGCHANDLE * inner) {
    return SaveObject(new DyalogException(error, AVToString(msg), AVToString(stack), AVToString(source), (Exception)GetSavedObject(inner)));
  }

  internal unsafe static tagGCHANDLE *_CreateException(LOCALP * lp) {
    return SaveObject(new Exception(PockToString(*(Int64 *)lp)));
  }

  internal static void _BridgeStop()
  {
  }

  /// <summary>
  /// Reading CodeBase on a dynamic assembly throws, so null is returned for those.
  /// </summary>
  internal static String AssemblyCodeBase(Assembly ass)
  {
    String tcb = null;
    if (!ass.IsDynamic)
      tcb = ass.CodeBase;
    return tcb;
  }

  internal static Assembly FindOneAssembly(Assembly[] all, String name)
  {
    Int32 i;
    String basename = Path.GetFileName(name);

    for (i = 0; i < all.Length; i++)
    {
      String tname;
      String tcb = AssemblyCodeBase(all[i]);

      if (tcb == null)
        continue;
      tname = Path.GetFileName(tcb);
      if (0 == String.Compare(basename, tname, true))
        return all[i];
    }
    return null;
  }


  /// <summary>
  /// Loads from filename when the file exists. A missing file sets ep to a FileNotFoundException
  /// with loader-style wording, and a load failure sets ep to the thrown exception; both return
  /// null, and ep is untouched on success.
  /// </summary>
  internal static Assembly LoadSingleAssembly(String filename, ref Exception ep) {
    Assembly a = null;

    try {
      if (!(File.Exists(filename))) {
        String txt = String.Format("Could not load file or assembly '{0}' or one of its dependencies. The system cannot find the file specified.", filename);
        ep = new FileNotFoundException(txt, filename);
      } else {
        a = Assembly.LoadFrom(filename);
      }
    } catch (Exception e) {
      ep = e;
    }
    return a;
  }

  internal static String ResolveAssemblyAlias(String Name) { return AssemblyAlias.ResolveAssemblyAlias(Name); }

  /// <summary>
  /// Builds an AssemblyCache from a comma-separated name list. Each name is first matched against
  /// assemblies already in the current domain; otherwise a name containing a backslash is loaded as
  /// a path, and a bare name is tried next to the executable and then in Utils.NetInstallDir.
  /// Failures become status lines and do not stop the loop.
  /// </summary>
  internal unsafe static tagGCHANDLE *_LoadAssemblies(sDyalogInterfaces *sdyalog, tagGCHANDLE * domain, tagGCHANDLE * ass, Char * names) {
#region  LoadAssemblies
    Assembly[] seenass;
    String path;
    UInt64 asscount;
    Assembly a;
    Exception ea = null;
    Exception ea2 = null;
    String name = new String(names);
    String[] namelist = name.Split(new Char[] { ',' });
    asscount = (UInt64)namelist.Length;
    if (ass != null)
      asscount++;
    if (asscount == 0)
      // nothing to load
      return null;
    // Slots: the optional saved assembly, this executing assembly, then one per name in order. For
    // example, ass given and names "A.dll,B.dll" give 4 slots: saved, executing, A, B.
    seenass = new Assembly[asscount + 1];
    {
      Object o;
      AssemblyBuilder ab;
      var all = AppDomain.CurrentDomain.GetAssemblies();
      asscount = 0;


      if (ass != null) {
        o = GetSavedObject(ass);
        ab = o as AssemblyBuilder;
        seenass[0] = ab;
        if (null == ab)
          seenass[0] = o as Assembly;

        asscount = 1;
      }
      seenass[asscount] = Assembly.GetExecutingAssembly();
      asscount++;

      foreach (String tpath in namelist) {
        path = tpath;
        try {

          var fname = Path.GetFileName(path);
          ea = null;
          ea2 = null;
          // asscount rises once per name even on failure, so each name keeps its own slot and
          // failed ones stay null.
          var which = (int)asscount;
          seenass[which] = FindOneAssembly(all, fname);

          if (seenass[which] == null) {
            String complete = null;

            if ((-1 != path.IndexOf("\\"))) {
              seenass[which] = Assembly.LoadFrom(path);
            } else {
              complete = ExeFilePath() + "\\" + path;
              a = LoadSingleAssembly(complete, ref ea);
              seenass[which] = a;


              if (null == a) {
                // Second attempt; ea keeps the first error and ea2 this one, so both can be
                // reported.
                complete = Utils.NetInstallDir() + path;
                seenass[which] = LoadSingleAssembly(complete, ref ea2);
              }
            }
            if (seenass[which] == null) {
              OutputStatusString(sdyalog, 0, "Assembly load failed:", StatusOutputSource.SessionDebug);
              OutputStatusString(sdyalog, 0, ea.Message, StatusOutputSource.SessionDebug);
              // The second message is printed only when it differs from the first, avoiding a
              // duplicate line.
              if (0 != String.Compare(ea.Message, ea2.Message))
                OutputStatusString(sdyalog, 0, ea2.Message, StatusOutputSource.SessionDebug);
            }
          }
        } catch (Exception e) {
          // The slot is cleared so later names still land in their own slots.
          seenass[asscount] = null;
          OutputStatusString(sdyalog, 0, e.Message, StatusOutputSource.SessionDebug);
        }
        asscount++;
      }
      return SaveObject(new AssemblyCache(seenass));
    }
#endregion
  }

  /// <summary>
  /// Returns a handle to the base type of the saved type, or of the object's runtime type when no
  /// type handle is given; System.Object and interfaces have a null base.
  /// </summary>
  internal unsafe static tagGCHANDLE *_GetBaseImplementation(sDyalogInterfaces *sdyalog, tagGCHANDLE *handle, tagGCHANDLE *type) {
    Type t = GetSavedType(GetSavedObject(handle), type);
    if (t != null)
      t = t.BaseType;
    return SaveObject(t);
  }

  internal unsafe static void _DisplayException(sDyalogInterfaces *sdyalog, Exception e, Int32 debug) {
    Int32 n = 0;
    if (e != null)
      do {
        var type = e.GetType().ToString();
        var message = e.Message;
        String output;
        if (message != null) {
          type += ": ";
          type += message;
        }
        OutputStatusString(sdyalog, n, type, StatusOutputSource.SessionDebug);
        if (debug != 0) {
          String loc = e.StackTrace;
          if (loc != null) {
            n++;
            output = "(";
            output += loc;
            output += ")";
            OutputStatusString(sdyalog, n, output, StatusOutputSource.SessionDebug);
          }
        }
        e = e.InnerException;
        n++;
      } while (e != null);
  }

  /// <summary>
  /// True when the saved AssemblyCache contains namespace name; a null handle, an empty name or an
  /// exception gives false.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal unsafe static Boolean _IsNamespace(sDyalogInterfaces *sdyalog, tagGCHANDLE *ac, Char * name) {
    try {
      Object o = GetSavedObject(ac);
      String fn = new String(name);
      if (o != null && fn.Length != 0 )
        if (((AssemblyCache)o).ContainsNamespace(fn))
          return true;
    } catch (Exception) {
    }
    return false;

  }

  /// <summary>
  /// Scans the current domain's assemblies in GetAssemblies order and returns the first type found
  /// under the full, case-sensitive name, or null.
  /// </summary>
  internal static Type GetTypeFromCurrentDomain(String name) {
    AppDomain ad = AppDomain.CurrentDomain;
    Int32 i;
    Assembly[] ass;
    Type rv = null;

    ass = ad.GetAssemblies();
    for (i = 0; i < ass.Length; i++) {
      rv = ass[i].GetType(name);
      if (rv != null)
        break;
    }
    return rv;
  }

  /// <summary>
  /// Returns the index of the first comma-separated entry recognised as a type or namespace, or -1.
  /// Type.GetType is tried first, and without an assembly-qualified name it only sees the core
  /// library and the calling assembly. Otherwise each entry followed by "*" is passed to
  /// Module.FindTypes with a filter on the type's full name (the entry itself, or a namespace
  /// holding the type), across every module of every loaded assembly.
  /// </summary>
  internal static Int32 _IsTypeOrNamespace(String list) {
#region _IsTypeOrNamespace
    String[] toBeTypeOrns = list.Split(new Char[] { ',' });
    Int32 i;
    Type t;
    Assembly[] ass;

    for (i = 0; i < toBeTypeOrns.Length; i++) {
      t = Type.GetType(toBeTypeOrns[i]);
      if (t != null)
        return i;
    }

    var n = toBeTypeOrns.Length;
    String[] NamespaceMatches = new String[n];
    n = 0;

    while (n < toBeTypeOrns.Length) {
      NamespaceMatches[n] = toBeTypeOrns[n] + "*";
      n++;
    }

    ass = AppDomain.CurrentDomain.GetAssemblies();

    for (i = 0; i < ass.Length; i++) {
      var mi = ass[i].GetModules();
      Int32 j;
      for (j = 0; j < mi.Length; j++) {
        Type[] res;
        var m = mi[j];
        Int32 k;
        // Entries are tried inside each module, so the result is the first entry matching in the
        // earliest assembly and module with any hit, not necessarily the lowest matching index.
        for (k = 0; k < NamespaceMatches.Length; k++) {
          var nm = NamespaceMatches[k];
          res = m.FindTypes((ty, c) => (ty.FullName + ".").StartsWith(((String)c).TrimEnd('*') + ".", StringComparison.Ordinal), nm);
          if (res.Length != 0) {
            return k;
          }
        }
      }
    }

    return -1;
#endregion
  }

  /// <summary>
  /// Forces a full blocking garbage collection; always returns 1.
  /// </summary>
  internal static Int32 _Compact() {
    GC.Collect();
    return 1;
  }

  /// <summary>
  /// ORs two saved values of the same enum type, writes the resulting enum into rslt and returns 1;
  /// for example, values 1 and 4 of one flags enum give 5. Different types, non-enums or a null
  /// handle leave rslt untouched and return 0.
  /// </summary>
  internal unsafe static Int32 AddEnum(sDyalogInterfaces *sdyalog, LOCALP *args, tagGCHANDLE *hl, tagGCHANDLE *hr, LOCALP *rslt) {
    Object ol, or;

    if (hl != null && hr != null) {
      ol = GetSavedObject(hl);
      or = GetSavedObject(hr);
      Type tl = ol.GetType();
      Type tr = or.GetType();

      if (tl.Equals(tr) && tl.IsEnum) {
        object enq;

        Int32 val = System.Convert.ToInt32(or) | System.Convert.ToInt32(ol);
        enq = Enum.ToObject(tl, val);
        *(Int64 *)rslt = (Int64)ObjectToPock(sdyalog, enq);
        return 1;
      }
    }
    return 0;
  }

}
