/*
 * Configures a dynamic assembly that will carry a saved workspace. Callers first set
 * _AssemblyBuilder, _AssemblyName, _verInfo, _flags and sdyalog, then call the Add* methods, each
 * of which places one custom attribute on _AssemblyBuilder; problems are reported as level 4
 * warnings through Module1.OutputStatusString rather than thrown. AddAssemblyNameVersion may
 * rewrite a _verInfo row, so it has to run before AddVersionAttributes for the rewritten value to
 * be used. AddIsolationAttribute records _isolation, which EmitBridgeLoader later reads to decide
 * whether the emitted type initializer loads bridge files, and the workspace bytes travel as the
 * argument of a BinaryAttribute.
 */
using System;
using System.Collections;
using System.Reflection; //
using System.Reflection.Emit; // Allows building of bridge assembly on the fly
using Telsalin; // Telsalin namespace
using System.IO;

partial class TelsalinWorkspace
{

    /// <summary>
    /// Target of every instance Add* method; it must be assigned before any of them is called, or
    /// SetCustomAttribute is reached through a null reference.
    /// </summary>
    unsafe public AssemblyBuilder _AssemblyBuilder;

    /// <summary>
    /// Module in which EmitBridgeLoader defines the loader type.
    /// </summary>
    unsafe public ModuleBuilder _ModuleBuilder;

    /// <summary>
    /// Holds the loader type builder once EmitBridgeLoader has called CreateType on it; null until
    /// then.
    /// </summary>
    unsafe public TypeBuilder _LocalBridgeLoader;

    /// <summary>
    /// AddAssemblyNameVersion writes the parsed version here.
    /// </summary>
    unsafe public AssemblyName _AssemblyName;

    unsafe public Hashtable _NamespaceDictionary;

    unsafe public string _File;

    unsafe public char* _src_file;

    unsafe public long _ptrs;

    unsafe public int _save;

    /// <summary>
    /// Bit flags; EmitBridgeLoader tests only the bit with value 8.
    /// </summary>
    unsafe public int _flags;

    unsafe public int _had_error;

    /// <summary>
    /// Set by AddIsolationAttribute and read by EmitBridgeLoader, where the value 3 turns on bridge
    /// loading.
    /// </summary>
    unsafe public int _isolation;

    /// <summary>
    /// Passed to Module1.OutputStatusString with every warning reported here.
    /// </summary>
    unsafe public sTelsalinInterfaces* sdyalog;

    /// <summary>
    /// Rows of name/value pairs, column 0 an attribute type name and column 1 its string argument;
    /// Length / 2 is taken as the row count, so a 3 by 2 array gives 3 rows.
    /// </summary>
    unsafe public string[,] _verInfo; // Assembly version information

    /// <summary>
    /// Marks the assembly with TelsalinDebugAttribute, built through its int constructor with debug
    /// passed unchanged.
    /// </summary>
    unsafe public void AddTelsalinDebugAttribute(int debug)
    {

        Object[] CAParams = new Object[1];

        var CADef = new Type[1];
        CADef[0] = typeof(int);

        CAParams[0] = debug;

        CustomAttributeBuilder CAB =
            new CustomAttributeBuilder(typeof(TelsalinDebugAttribute).GetConstructor(CADef), CAParams);


        _AssemblyBuilder.SetCustomAttribute(CAB);
        // GC.KeepAlive(this) ends each instance method so the object stays reachable until its
        // work is done.
        GC.KeepAlive(this);
    }

    /// <summary>
    /// Also records the value in _isolation, so this call must come before EmitBridgeLoader for the
    /// loader to see it.
    /// </summary>
    unsafe public void AddIsolationAttribute(int isolation)
    {

        Object[] CAParams = new Object[1];

        var CADef = new Type[1];
        CADef[0] = typeof(int);

        CAParams[0] = isolation;

        var CAB = new CustomAttributeBuilder(typeof(TelsalinIsolationAttribute).GetConstructor(CADef), CAParams);

        this._isolation = isolation;

        _AssemblyBuilder.SetCustomAttribute(CAB);
        GC.KeepAlive(this);
    }

    unsafe public void AddCommandLineAttribute(String cmdline)
    {

        Object[] cmd = new Object[1];

        var decl = new Type[1];
        decl[0] = typeof(String);

        cmd[0] = cmdline;
        var CAB =
            new CustomAttributeBuilder(typeof(TelsalinCommandLineAttribute).GetConstructor(decl), cmd);

        _AssemblyBuilder.SetCustomAttribute(CAB);
        GC.KeepAlive(this);

    }

    /// <summary>
    /// Uses the parameterless constructor, taking the shared empty type and argument arrays.
    /// </summary>
    unsafe public void AddPartiallyTrustedAttribute()
    {
        CustomAttributeBuilder CAB;
        CAB = new CustomAttributeBuilder(
            typeof(System.Security.AllowPartiallyTrustedCallersAttribute).GetConstructor(TelsalinNet.Utils.EmptyTypeArray), TelsalinNet.Utils.EmptyObjectArray);

        _AssemblyBuilder.SetCustomAttribute(CAB);
        GC.KeepAlive(this);
    }


    /// <summary>
    /// Looks up the constructor of t whose parameter types are the runtime types of args, so a
    /// single string argument needs a (string) constructor. If none matches, a warning naming the
    /// type is sent and the attribute is left off instead of throwing.
    /// </summary>
    unsafe public void AddStringAttribute(Type t, Object[] args)
    {
        int i;
        Type[] decl = new Type[1];
        for (i = 0; i < args.Length; i++)
        {
            decl[i] = args[i].GetType();
        }
        var ci = t.GetConstructor(decl);
        if (ci == null)
        {
            String Warning1 = "Could not find a constructor for CustomAttribute \"";
            String Warning2 = "\" that accepts a single string parameter.\n" +
                "Custom attributes that require different constructor parameters should be specified in the assembly's APL code rather than the Version Information Dialog.\n" +
                "This attribute has been omitted.";
            Module1.OutputStatusString(this.sdyalog, 0, Warning1 + t.Name+ Warning2, StatusOutputSource.SessionDebug); // send as a warning
            return;
        }

        CustomAttributeBuilder CAB =
         new CustomAttributeBuilder(ci, args);
        _AssemblyBuilder.SetCustomAttribute(CAB);
        GC.KeepAlive(this);
    }

    unsafe public void AddAssemblyKeyFileAttribute(string keyName)
    {
        Object[] CAParams = new Object[1];

        var CADef = new Type[1];
        CADef[0] = typeof(String);

        CAParams[0] = keyName;

        CustomAttributeBuilder CAB =
            new CustomAttributeBuilder(typeof(AssemblyKeyFileAttribute).GetConstructor(CADef), CAParams);

        _AssemblyBuilder.SetCustomAttribute(CAB);
        GC.KeepAlive(this);
    }

    /// <summary>
    /// The attribute's argument is always true.
    /// </summary>
    unsafe public void AddDelaySignAttribute()
    {

        Object[] CAParams = new Object[1];

        var CADef = new Type[1];
        CADef[0] = typeof(bool);

        CAParams[0] = true;

        CustomAttributeBuilder CAB =
            new CustomAttributeBuilder(typeof(AssemblyDelaySignAttribute).GetConstructor(CADef), CAParams);


        _AssemblyBuilder.SetCustomAttribute(CAB);
        GC.KeepAlive(this);
    }

    /// <summary>
    /// Requires a non-null _verInfo. Each row's name is resolved in three tries: as given, with
    /// System.Reflection. prepended, then also with Attribute appended, so "AssemblyTitle" resolves
    /// on the third try to System.Reflection.AssemblyTitleAttribute. Unresolved names produce a
    /// warning and are skipped; resolved ones go through AddStringAttribute with the row's value.
    /// </summary>
    unsafe public void AddVersionAttributes()
    {

        var verInfoDim = (ulong)(_verInfo.Length / 2);

        ulong i;
        for (i = 0; (i < verInfoDim); ++i)
        {

            var verInfoI = ((int)i);

            string Name = _verInfo[verInfoI, 0];
            string Info = _verInfo[verInfoI, 1];

            var t = Type.GetType(Name);
            if (t == null)
            {
                t = Type.GetType("System.Reflection." + Name);
            }
            if (t == null)
            {
                t = Type.GetType("System.Reflection." + Name + "Attribute");
            }

            if (t == null)
            {
                Module1.OutputStatusString(this.sdyalog, 0, "CustomAttribute type \"" + Name + "\" could not be found in any of the referenced assemblies. Omitted.", StatusOutputSource.SessionDebug);
                continue; // ignore the form and move on to the next
            }


            Object[] args = { Info };
            AddStringAttribute(t, args);

        }

        // DefineVersionInfoResource builds the unmanaged version resource from the assembly's
        // attributes, so it comes after the loop has applied them.
        _AssemblyBuilder.DefineVersionInfoResource();

        GC.KeepAlive(this);
    }

    /// <summary>
    /// Finds the first row named AssemblyVersion or AssemblyVersionAttribute, in any letter case,
    /// and parses its value into _AssemblyName.Version, so "1.2.3" becomes Version 1.2.3. A null
    /// _verInfo leaves the version untouched.
    /// </summary>
    unsafe public void AddAssemblyNameVersion()
    {

        String Warning1 = "Invalid AssemblyVersionAttribute " + "\"";
        String Warning2 = "\"";
        String Warning3 = ": ";
        String Warning4 = "\n";
        String Warning5 = "Version set to " + "\"";
        String Warning6 = "0.0.0.0";
        String Warning7 = "\"";


        if (_verInfo != null)
        {
            var verInfoDim = (ulong)(_verInfo.Length / 2);
            ulong i;
            for (i = 0; i < verInfoDim; ++i)
            {

                var verInfoI = ((int)i);
                string Name = _verInfo[verInfoI, 0];
                string Info = _verInfo[verInfoI, 1];

                if (0 == String.Compare("AssemblyVersionAttribute", Name, true) ||
                    0 == String.Compare("AssemblyVersion", Name, true))
                {

                    try
                    {
                        _AssemblyName.Version = new Version(Info);
                    }
                    catch (Exception ex)
                    {
                        _verInfo[verInfoI, 1] = Warning6;
                        String msg = Warning1 + Info + Warning2 + Warning3;
                        msg = msg + ex.Message + Warning4;
                        msg = msg + Warning5 + Warning6 + Warning7;
                        Module1.OutputStatusString(this.sdyalog, 0, msg, StatusOutputSource.SessionDebug); // send as a warning
                    }

                    // Only the first matching row is used; later duplicates are ignored.
                    break;
                }
            }
        }
        GC.KeepAlive(this);
    }

    /// <summary>
    /// Defines and creates the public type Telsalin.TelsalinLocalBridgeLoader, whose static
    /// constructor, run by the runtime on first use of the type, loads bridge assemblies from the
    /// folder of the built assembly. Only when _isolation is 3 does that constructor do anything;
    /// otherwise it just returns.
    /// </summary>
    unsafe public void EmitBridgeLoader()
    {

        TypeBuilder btb =
        _ModuleBuilder.DefineType("Telsalin.TelsalinLocalBridgeLoader", TypeAttributes.Public);

        btb.DefineField("$LocalBridgeAssembly", typeof(Assembly), FieldAttributes.Assembly | FieldAttributes.Static);

        String BridgeSolutionPath1;

        String BridgeSolutionPath2;

        int solutionBridge;
        // A set 8 bit in _flags picks bridge variant 1, otherwise 0; the same value goes to both
        // SelectBridge and BridgeFileName so they agree.
        if ((0 == (this._flags & 8)))
        {
            solutionBridge = 0;
        }
        else
        {
            solutionBridge = 1;
        }
        Module1.SelectBridge(64, solutionBridge, 1);

        BridgeSolutionPath1 = "dyalognet.dll";

        // The second file name is fixed into the IL as a literal at build time.
        BridgeSolutionPath2 = new string(Module1.BridgeFileName(64, solutionBridge, 1));

        // Parameter type lists for finding the overloads Path.Combine(string, string),
        // Assembly.LoadFrom(string) and String.Substring(int).
        var tB = new Type[2];

        Type tString = typeof(String);

        tB[0] = tString;
        tB[1] = tString;

        var tS = new Type[1];
        tS[0] = typeof(string);

        var tI = new Type[1];
        tI[0] = typeof(int);

        var ilg = btb.DefineTypeInitializer().GetILGenerator();

        if (this._isolation == (int)ISOLATION.ISOLATION_LOCAL) // If it is a local web object, prepend the bridge's location
        {
            // The emitted code takes the executing assembly's CodeBase, drops its first eight
            // characters and reduces it to a directory, leaving that directory as the only value
            // on the stack.
            ilg.Emit(OpCodes.Call, typeof(Assembly).GetMethod("GetExecutingAssembly"));
            ilg.Emit(OpCodes.Callvirt, typeof(Assembly).GetProperty("CodeBase").GetGetMethod());
            ilg.Emit(OpCodes.Ldc_I4_8);
            ilg.Emit(OpCodes.Call, typeof(String).GetMethod("Substring",tI));
            ilg.Emit(OpCodes.Call, typeof(Path).GetMethod("GetDirectoryName", tS));

            {
                // Dup keeps a copy of the directory for the second Combine; the first copy is
                // joined with the first file name and loaded, and Pop drops the returned Assembly.
                ilg.Emit(OpCodes.Dup);
                ilg.Emit(OpCodes.Ldstr, BridgeSolutionPath1);
                ilg.Emit(OpCodes.Call, typeof(Path).GetMethod("Combine",tB));
                ilg.Emit(OpCodes.Call, typeof(Assembly).GetMethod("LoadFrom",tS));
                ilg.Emit(OpCodes.Pop);
            }
            // The kept directory is joined with the second file name and loaded; Pop leaves the
            // stack empty for Ret.
            ilg.Emit(OpCodes.Ldstr, BridgeSolutionPath2);
            ilg.Emit(OpCodes.Call, typeof(Path).GetMethod("Combine",tB));
            ilg.Emit(OpCodes.Call, typeof(Assembly).GetMethod("LoadFrom",tS));
            ilg.Emit(OpCodes.Pop);
            ilg.Emit(OpCodes.Ret);
        }
        else
        {
            // ELSE We need a dummy otherwise we have a stack imbalance
            ilg.Emit(OpCodes.Ret);
        }

        // CreateType finalizes the type, so no members can be added to it afterwards.
        btb.CreateType();
        _LocalBridgeLoader = btb;
    }


    /// <summary>
    /// Places the workspace bytes on the assembly as the single byte[] argument of BinaryAttribute;
    /// being static, it works on any AssemblyBuilder passed in.
    /// </summary>
    unsafe static public void AddWorkspaceAttribute(AssemblyBuilder ass, Byte[] ws)
    {
        object[] obj = new object[1] { ws };
        var tS = new Type[1] {typeof(byte[])};
        CustomAttributeBuilder builder = new CustomAttributeBuilder(typeof(BinaryAttribute).GetConstructor(tS), obj);
        ass.SetCustomAttribute(builder);
    }


    /// <summary>
    /// wsid is a null-terminated path; the file is read into one array sized by the stream length
    /// and embedded through AddWorkspaceAttribute, and the stream is closed after the attribute is
    /// set.
    /// </summary>
    unsafe public void AddWorkspaceResource(char* wsid)
    {
        var ws = new String(wsid);
        var fileStreamIn = File.Open(ws, FileMode.Open, FileAccess.Read);
        var wsBytes = new byte[fileStreamIn.Length];
        fileStreamIn.Read(wsBytes, 0, (int)fileStreamIn.Length);
        AddWorkspaceAttribute(_AssemblyBuilder, wsBytes);
        fileStreamIn.Close();
        GC.KeepAlive(this);
    }

}
