/*
 * A workspace exported as a .NET assembly. The interpreter makes the workspace (_NewWorkspace),
 * a class for each of its namespaces (_NewNamespace), the classes' functions, fields and events
 * (_EmitFunction, _EmitField, _EmitEvent), then finishes the types and saves the assembly
 * (_SaveAssembly). Each member calls back into the interpreter through the class's ToDyalog
 * helper.
 *
 * What the interpreter passes:
 * - WORKSPACEINFO.versions: an n by 2 nested array of (attribute name, value) rows, or null.
 * - a function's LOCALP: a vector of its overloads, each (result type name, vector of argument
 *   type names, vector of argument names, flags); flag 1 makes the function static.
 * - NETFIELDINFO: name, type name, flags (1 static, 2 a property whose value the interpreter
 *   keeps), initial value (null for none).
 * - an event's LOCALP: (name, delegate type name).
 * Type names are classes of the workspace, names the assembly cache knows, or full type names.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization.Formatters.Binary;
using Telsalin;
using TelsalinNet;

partial class TelsalinWorkspace
{
    internal int _debug;

    internal unsafe TelsalinWorkspace(sDyalogInterfaces* sdyalog, WORKSPACEINFO* info, long ptrs)
    {
        this.sdyalog = sdyalog;
        _ptrs = ptrs;
        _NamespaceDictionary = new Hashtable();
        _File = Path.GetFullPath(new string(info->file));
        _src_file = info->srcFile;
        _flags = info->flags;
        _save = info->save;
        _debug = info->debug;
        Pocket* v = info->versions == null ? null : info->versions->p;
        if (v != null && v->count >= 2)
        {
            _verInfo = new string[v->count / 2, 2];
            for (long i = 0; i < v->count / 2 * 2; i++)
                _verInfo[i / 2, i % 2] = Module1.PockToString((long)((Pocket**)Pocket.Data(v))[i]);
        }
        _AssemblyName = new AssemblyName(new string(info->assemblyName));
        AddAssemblyNameVersion();
        _AssemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(_AssemblyName, AssemblyBuilderAccess.RunAndSave, Path.GetDirectoryName(_File));
        _ModuleBuilder = _AssemblyBuilder.DefineDynamicModule(_AssemblyName.Name, Path.GetFileName(_File), _debug != 0);
        AddTelsalinDebugAttribute(_debug);
        AddIsolationAttribute(info->isolation);
        AddCommandLineAttribute(info->commandLine == null ? "" : new string(info->commandLine));
        if (_verInfo != null)
            AddVersionAttributes();
    }
}

partial class TelsalinNamespace
{
    /// <summary>A top-level class of the workspace, public, deriving from baseType.</summary>
    public unsafe TelsalinNamespace(TelsalinWorkspace ws, tagGCHANDLE* hac, string name, Type baseType, uint flags) : this(ws.sdyalog, hac)
    {
        _Name = name;
        _AssemblyBuilder = ws._AssemblyBuilder;
        _ptrs = (int)ws._ptrs;
        _debug = ws._debug;
        _nsr_flags = flags;
        _TypeBuilder = ws._ModuleBuilder.DefineType(name, TypeAttributes.Public | TypeAttributes.Class, baseType);
        _PropDictionary = new Hashtable();
        _InitializedInstanceFields = new ArrayList();
        _InitializedSharedFields = new ArrayList();
        _StaticToTelsalinField = _TypeBuilder.DefineField("$ToDyalogStatic", typeof(ToTelsalin), FieldAttributes.Private | FieldAttributes.Static);
        _InstanceToTelsalinField = _TypeBuilder.DefineField("$ToDyalogInstance", typeof(ToTelsalin), FieldAttributes.Private);
        _idxBuilder = _TypeBuilder.DefineField("$idx", typeof(int), FieldAttributes.Private);
        _disposedBuilder = _TypeBuilder.DefineField("$disposed", typeof(int), FieldAttributes.Private);
        DefineIDXGetterFunction();
        DefineFieldInitializers();
    }

    private static unsafe Pocket* Item(Pocket* p, long i)
    {
        return ((Pocket**)Pocket.Data(p))[i];
    }

    public unsafe void EmitFunctionOverloads(Hashtable dict, char* name, LOCALP* info)
    {
        var all = new FunctionDefinition[0];
        for (long i = 0; i < info->p->count; i++)
        {
            Pocket* o = Item(info->p, i);
            var fd = new FunctionDefinition { Name = new string(name) };
            fd.ReturnType = GetActiveType(dict, Item(o, 0), 0, typeof(void), name, 4);
            fd.ArgTypes = new Type[Item(o, 1)->count];
            fd.ArgNames = new string[fd.ArgTypes.Length];
            for (int j = 0; j < fd.ArgTypes.Length; j++)
            {
                fd.ArgTypes[j] = GetActiveType(dict, Item(Item(o, 1), j), 0, typeof(object), name, 4);
                fd.ArgNames[j] = Module1.PockToString((long)Item(Item(o, 2), j));
            }
            fd.atts = ((int)Module1.PockToType(sdyalog, Item(o, 3), -1, typeof(int)) & 1) != 0 ? MethodAttributes.Static : 0;
            all = fd.Append(all);
        }
        foreach (FunctionDefinition fd in all)
        {
            bool isStatic = fd.atts == MethodAttributes.Static;
            MethodBuilder mb = isStatic ? TypeBuilder_DefineStaticMethod(_TypeBuilder, fd.Name, fd.ReturnType, fd.ArgTypes)
                : TypeBuilder_DefineMethod(_TypeBuilder, fd.Name, fd.ReturnType, fd.ArgTypes);
            for (int j = 0; j < fd.ArgNames.Length; j++)
                mb.DefineParameter(j + 1, ParameterAttributes.None, fd.ArgNames[j]);
            ILGenerator IL = mb.GetILGenerator();
            EmitToTelsalinFieldGetter(IL, (byte)(isStatic ? 1 : 0));
            IL.Emit(OpCodes.Ldstr, fd.Name);
            Module1.EmitArgumentArray(IL, fd.ArgTypes, isStatic ? 0 : 1);
            if (isStatic)
                IL.Emit(OpCodes.Ldc_I4_0);
            else
                EmitIDXGetterCall(IL);
            IL.Emit(OpCodes.Ldc_I4_0);
            Module1.EmitTypeArray(IL, fd.ReturnType);
            IL.Emit(OpCodes.Ldnull);
            IL.Emit(isStatic ? OpCodes.Ldc_I4_1 : OpCodes.Ldc_I4_0);
            Module1.EmitCallAndReturn(IL, fd.ReturnType);
        }
        GC.KeepAlive(this);
    }

    public unsafe void EmitField(Hashtable dict, NETFIELDINFO* fld)
    {
        string name = new string(fld->name);
        Type ft = GetActiveType(dict, Module1.StringToPock(sdyalog, new string(fld->type)), 0, typeof(object), fld->name, 4);
        if ((fld->flags & 2) != 0)
        {
            PropertyBuilder pb = _TypeBuilder.DefineProperty(name, PropertyAttributes.None, ft, null);
            pb.SetGetMethod(DefineTriggeredGetter(fld, name, ft));
            pb.SetSetMethod(DefineTriggeredSetter(fld, name, ft));
            _PropDictionary[name] = pb;
            return;
        }
        bool isStatic = (fld->flags & 1) != 0;
        FieldBuilder fb = _TypeBuilder.DefineField(name, ft, FieldAttributes.Public | (isStatic ? FieldAttributes.Static : 0));
        if (fld->value != null)
        {
            var ms = new MemoryStream();
            new BinaryFormatter().Serialize(ms, Module1.PockToType(sdyalog, fld->value, -1, ft));
            fb.SetCustomAttribute(new CustomAttributeBuilder(typeof(InitialFieldValue).GetConstructor(new[] { typeof(byte[]) }), new object[] { ms.ToArray() }));
            (isStatic ? _InitializedSharedFields : _InitializedInstanceFields).Add(fb);
        }
        GC.KeepAlive(this);
    }

    /// <summary>An event with add and remove methods that combine handlers in a private field.</summary>
    public unsafe void EmitEvent(Hashtable dict, LOCALP* evt)
    {
        string name = Module1.PockToString((long)Item(evt->p, 0));
        fixed (char* desc = name)
        {
            Type et = GetActiveType(dict, Item(evt->p, 1), 0, typeof(EventHandler), desc, 4);
            FieldBuilder fb = _TypeBuilder.DefineField(name, et, FieldAttributes.Private);
            EventBuilder eb = _TypeBuilder.DefineEvent(name, EventAttributes.None, et);
            foreach (string op in new[] { "Combine", "Remove" })
            {
                MethodBuilder mb = _TypeBuilder.DefineMethod((op == "Combine" ? "add_" : "remove_") + name,
                    MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName, null, new[] { et });
                ILGenerator IL = mb.GetILGenerator();
                IL.Emit(OpCodes.Ldarg_0);
                IL.Emit(OpCodes.Ldarg_0);
                IL.Emit(OpCodes.Ldfld, fb);
                IL.Emit(OpCodes.Ldarg_1);
                IL.Emit(OpCodes.Call, typeof(Delegate).GetMethod(op, new[] { typeof(Delegate), typeof(Delegate) }));
                IL.Emit(OpCodes.Castclass, et);
                IL.Emit(OpCodes.Stfld, fb);
                IL.Emit(OpCodes.Ret);
                if (op == "Combine")
                    eb.SetAddOnMethod(mb);
                else
                    eb.SetRemoveOnMethod(mb);
            }
        }
        GC.KeepAlive(this);
    }

    /// <summary>
    /// The type named by p (a name, or a reference to a Type): a class of this workspace, a type the
    /// assembly cache knows, or a full type name. An empty p gives tDefault; an unknown name gives
    /// tDefault with a status line at the given level.
    /// </summary>
    public unsafe Type GetActiveType(Hashtable dict, Pocket* p, ulong flags, Type tDefault, char* desc, int level)
    {
        if (p == null || p->count == 0)
            return tDefault;
        if (p->eltype == ELTYPES.APLREF)
            return Module1.GetSavedObject(*(tagGCHANDLE**)Pocket.Data(p)) as Type ?? tDefault;
        string tn = Module1.PockToString((long)p);
        if (dict[tn] is TelsalinNamespace ns)
            return ns._TypeBuilder;
        Type t = (_AssemblyCache == null ? null : Module1._IsType(_AssemblyCache, tn)) ?? Type.GetType(tn);
        if (t == null)
        {
            Module1.OutputStatusString(sdyalog, 0, new string(desc) + ": type \"" + tn + "\" not found; " + tDefault + " used", level);
            t = tDefault;
        }
        GC.KeepAlive(this);
        return t;
    }

    /// <summary>
    /// Finishes the type: field initialisers, the constructors (one taking an interpreter, which
    /// may be null, and a parameterless one passing null), a type initialiser that makes the static
    /// ToDyalog helper as the constructor does with a null interpreter and initialises the shared
    /// fields, Dispose and Finalize.
    /// </summary>
    public Type CreateType()
    {
        DefineInstanceFieldInitializers();
        DefineSharedFieldInitializers();
        ConstructorBuilder ci = TypeBuilder_DefineConstructor(_TypeBuilder, new[] { typeof(TelsalinInterpreter) });
        ILGenerator IL = ci.GetILGenerator();
        EmitBaseConstructor(_TypeBuilder, IL);
        EmitConstructorBody(IL, 1);
        IL.Emit(OpCodes.Ret);
        IL = TypeBuilder_DefineConstructor(_TypeBuilder, Utils.EmptyTypeArray).GetILGenerator();
        IL.Emit(OpCodes.Ldarg_0);
        IL.Emit(OpCodes.Ldnull);
        IL.Emit(OpCodes.Call, ci);
        IL.Emit(OpCodes.Ret);
        MethodBuilder si = _TypeBuilder.DefineMethod("$InitializeStatic", MethodAttributes.Static | MethodAttributes.Private, null, new[] { typeof(TelsalinInterpreter) });
        EmitConstructorBody(IL = si.GetILGenerator(), 0);
        IL.Emit(OpCodes.Ret);
        IL = _TypeBuilder.DefineTypeInitializer().GetILGenerator();
        IL.Emit(OpCodes.Ldnull);
        IL.Emit(OpCodes.Call, si);
        IL.Emit(OpCodes.Call, _InitializeSharedFields);
        IL.Emit(OpCodes.Ret);
        DefineFinalizers();
        return _TypeBuilder.CreateType();
    }
}

internal partial class Module1
{
    internal static unsafe tagGCHANDLE* _NewNamespace(tagGCHANDLE* ws, tagGCHANDLE* hac, char* name, tagGCHANDLE* baseType, uint flags)
    {
        var oows = GetSavedObject(ws) as DyalogWorkspace;
        try
        {
            var ns = new DyalogNamespace(oows, hac, new string(name), GetSavedObject(baseType) as Type ?? typeof(object), flags);
            oows._NamespaceDictionary[ns._Name] = ns;
            return SaveObject(ns);
        }
        catch (Exception ex)
        {
            _DisplayException(oows.sdyalog, ex, 0);
            return null;
        }
    }

    /// <summary>
    /// Puts the workspace file wsid into the assembly, finishes its classes and saves it (when the
    /// workspace says so). Returns 1, or 0 with the exception displayed.
    /// </summary>
    internal static unsafe int _SaveAssembly(tagGCHANDLE* ws, char* wsid)
    {
        var oows = GetSavedObject(ws) as DyalogWorkspace;
        try
        {
            oows.AddWorkspaceResource(wsid);
            oows.EmitBridgeLoader();
            foreach (DyalogNamespace ns in oows._NamespaceDictionary.Values)
                ns.CreateType();
            if (oows._save != 0)
                oows._AssemblyBuilder.Save(Path.GetFileName(oows._File));
            return 1;
        }
        catch (Exception ex)
        {
            _DisplayException(oows.sdyalog, ex, 0);
            return 0;
        }
    }

    /// <summary>The cache behind hac, with dynamic assemblies kept or dropped and ab added.</summary>
    internal static unsafe AssemblyCache FilteredAssemblyCache(tagGCHANDLE* hac, AssemblyBuilder ab, uint flags)
    {
        var ac = GetSavedObject(hac) as AssemblyCache;
        ac?.FilterDynamicAssemblies(ab, flags);
        return ac;
    }

    /// <summary>There is one bridge build, this assembly, so every choice selects it (0).</summary>
    internal static int SelectBridge(int bits, int variant, int flags) { return 0; }

    internal static char[] BridgeFileName(int bits, int variant, int flags)
    {
        return Path.GetFileName(typeof(Module1).Assembly.Location).ToCharArray();
    }

    internal static ConstructorBuilder TypeBuilder_DefineConstructor(TypeBuilder tb, Type[] parms)
    {
        return tb.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, parms);
    }

    /// <summary>Pushes an object[] of the arguments from index first on, value types boxed.</summary>
    internal static void EmitArgumentArray(ILGenerator IL, Type[] args, int first)
    {
        IL.Emit(OpCodes.Ldc_I4, args.Length);
        IL.Emit(OpCodes.Newarr, typeof(object));
        for (int i = 0; i < args.Length; i++)
        {
            IL.Emit(OpCodes.Dup);
            IL.Emit(OpCodes.Ldc_I4, i);
            IL.Emit(OpCodes.Ldarg, (short)(first + i));
            if (args[i].IsValueType)
                IL.Emit(OpCodes.Box, args[i]);
            IL.Emit(OpCodes.Stelem_Ref);
        }
    }

    /// <summary>Pushes a Type[] holding the result type, or null for void.</summary>
    internal static void EmitTypeArray(ILGenerator IL, Type ret)
    {
        if (ret == typeof(void))
        {
            IL.Emit(OpCodes.Ldnull);
            return;
        }
        IL.Emit(OpCodes.Ldc_I4_1);
        IL.Emit(OpCodes.Newarr, typeof(Type));
        IL.Emit(OpCodes.Dup);
        IL.Emit(OpCodes.Ldc_I4_0);
        IL.Emit(OpCodes.Ldtoken, ret);
        IL.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
        IL.Emit(OpCodes.Stelem_Ref);
    }

    /// <summary>Calls ToDyalog.Call with what is on the stack and returns its result as ret.</summary>
    internal static void EmitCallAndReturn(ILGenerator IL, Type ret)
    {
        IL.Emit(OpCodes.Call, typeof(ToDyalog).GetMethod("Call"));
        if (ret == typeof(void))
            IL.Emit(OpCodes.Pop);
        else
            IL.Emit(ret.IsValueType ? OpCodes.Unbox_Any : OpCodes.Castclass, ret);
        IL.Emit(OpCodes.Ret);
    }
}
