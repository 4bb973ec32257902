/*
 * Loads the interpreter library for an assembly built from APL code, sets up or borrows its
 * interface block and loads the saved workspace, either embedded in an attribute or read from a
 * .dws file beside the assembly. After loading, `ToDyalog` creates instances through the native
 * layer and reads or writes triggered fields by class and instance index. It also restores field
 * values stored as serialized attributes. On domain unload or disposal it tells the native side,
 * releases weak references and frees the interface block only when it allocated that block itself.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.IO;
using System.Configuration;
using System.Runtime.Serialization.Formatters.Binary;
using Telsalin;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

internal class FunctionDefinition
{
    public string Name;
    public Type ReturnType;
    public Type[] ArgTypes;
    public string[] ArgNames;
    public MethodAttributes atts;

	/// <summary>
	/// Returns a new array one element longer than `all`, with the existing entries copied in order
	/// and this definition placed last. For example, two entries give three, with `this` at index
	/// 2. An empty array gives a one-element array holding only `this`.
	/// </summary>
	public FunctionDefinition[] Append(FunctionDefinition[] all)
	{
		int pos;
		FunctionDefinition[] result;

        pos = all.Length;
		result = new FunctionDefinition[pos + 1];
		pos = 0;
		if (0 < all.Length)
		{
			do
			{
				result[pos] = all[pos];
				pos = 1 + pos;

			} while (pos < all.Length);

		}
		result[pos] = this;

		return result;
	}
    
}
public unsafe partial class ToDyalog: INamespaceDisposer, IDisposable
{
    /// <summary>
    /// Process-wide counter, raised atomically by `InstanceCreate` on every successful creation.
    /// </summary>
    public static Int64 CreateCount = 0;
    public static Int64 DisposeCount = 0;

    /// <summary>
    /// Native interface block used by every Sync call; `bFree_sdyalog` records whether this object
    /// owns it.
    /// </summary>
    protected sDyalogInterfaces *sdyalog;
    private HINSTANCE__* _hDyalog;
    /// <summary>
    /// Class index returned by `_ToDyalog` and passed with every native call for this class.
    /// </summary>
    private int idx_class;
    private int debug;
	private string _AssemblyName;
    private ISOLATION _isolation;
    private IntPtr _ptrs;
    private DyalogWeakReferences _weaks;
    private DyalogInterpreter _interpreter;
    public bool bFree_sdyalog = false;
    public void Free_sdyalog()
    {
        // Only a block allocated by this object is freed; a block borrowed from an interpreter or
        // passed to a constructor is left to its owner.
        if (bFree_sdyalog) {
            if (sdyalog != null) {
                Module1.ProcessFree(sdyalog);
                sdyalog = null;
            }
        }
    }

   private void cancelRef()
    {
        // Weak references are destroyed while `sdyalog` is still valid, because `Destroy` receives
        // it. Freeing the block first would hand it a released pointer.
        DyalogWeakReferences weaks = _weaks;
        if (weaks != null) {
            weaks.Destroy(sdyalog);
        }
        Free_sdyalog();
    }

    ~ToDyalog()
    {
        cancelRef();
    }
    
    public void unload_domain(object sender, EventArgs e)
    {
        DisposeOfNamespace();
    }
    public virtual void DisposeOfNamespace()
    {
        // The native strings are freed only after `SyncUnloadDomain` returns. The domain's
        // friendly name, the assembly name and the domain id identify which workspace state to
        // unload.
        if (sdyalog != null)
        {
           char* bname = Module1.StringToHGlobal(_AssemblyName);
			char* dname;
			dname = Module1.StringToHGlobal(System.AppDomain.CurrentDomain.FriendlyName);
           Module1.SyncUnloadDomain(sdyalog, dname, bname, System.AppDomain.CurrentDomain.Id);
			Module1.FreeHGlobal(bname);
			Module1.FreeHGlobal(dname);
        }
        GC.KeepAlive(this);
    }
    
    public static string GetSourceFileAttribute(Assembly ass)
	{
		DyalogSourceFileAttribute[] att;
        Type attType = typeof(DyalogSourceFileAttribute);
		att = (DyalogSourceFileAttribute[])ass.GetCustomAttributes(attType, false);
		// Any count other than exactly one, including none, yields null, so the caller falls back
		// to the assembly's simple name.
		if (att.Length == 1)
			return att[0].file;
		else
			return null;
	}
    public static string GetCommandLineAttribute(Assembly ass)
	{
        DyalogCommandLineAttribute[] att;
        Type attType = typeof(DyalogCommandLineAttribute);
		att = (DyalogCommandLineAttribute[])ass.GetCustomAttributes(attType, false);
		if (att.Length == 1)
			return att[0].cmdLine;
		else
			return "";
	}
    public static ISOLATION GetIsolationAttribute(Assembly ass)
	{
		DyalogIsolationAttribute[] att;
		Type attType = typeof(DyalogIsolationAttribute);
		att = (DyalogIsolationAttribute[])ass.GetCustomAttributes(attType, false);
		if (att.Length == 1)
		{
			return att[0].isolation;
		}
		else
			return ISOLATION.ISOLATION_PROCESS;
	}
    /// <summary>
    /// An unrecognized or missing config value leaves the default `ISOLATION_PROCESS`, and the
    /// comparisons ignore case. The assembly attribute then overrides the config whenever its
    /// numeric enum value is larger, so the stricter of the two, by enum order, wins.
    /// </summary>
    public static ISOLATION GetIsolationSetting(Assembly ass)
	{
		ISOLATION set;
		string setting;
        ISOLATION att;

		setting = ConfigurationSettings.AppSettings["DyalogIsolationMode"];
		set = ISOLATION.ISOLATION_PROCESS;
		if (0 == string.Compare(setting, "DyalogIsolationAssembly", true))
			set = ISOLATION.ISOLATION_ASSEMBLY;
		else 
			if (0 == string.Compare(setting, "DyalogIsolationApplication", true))
				set = ISOLATION.ISOLATION_APP;
			else
				if (0 == string.Compare(setting, "DyalogIsolationProcess", true))
					set = ISOLATION.ISOLATION_PROCESS;
				else
					if (0 == string.Compare(setting, "DyalogIsolationLocal", true))
						set = ISOLATION.ISOLATION_LOCAL;

		att = GetIsolationAttribute(ass);
		if (att > set)
			return att;
		else
			return set;
	}
    
    public int _ToDyalog(Assembly ass, string assName, string wsName, int dbg, Type type, DyalogInterpreter Interpreter)
    {
        string path;
        string oerror=null;
        HINSTANCE__* hlib;
        int binaryMode;

        // Debug level 0 gives `binaryMode` 1, and any nonzero level gives 0.
        binaryMode = (dbg == 0 ? 1 : 0);
        Module1.SelectBridge(64, binaryMode, 1);
		oerror = null;
		_isolation = GetIsolationSetting(ass);
        _interpreter = Interpreter;
        debug = dbg;

        if (string.IsNullOrEmpty(assName))
            throw new DyalogLoadException("Assembly name was null or empty.");
        _AssemblyName = assName;
        hlib = Module1.LoadCachedLibrary(_isolation, debug, ass, GetSourceFileAttribute(ass),
            Interpreter, ref oerror);
        _hDyalog = hlib;
        if (hlib != null)
        {
            if (null != Interpreter)
            {
                // With an interpreter, its existing interface block is shared and must not be
                // freed here.
                sdyalog = Interpreter.sdyalog;
                bFree_sdyalog = false;
            }
            else
            {
                // Without an interpreter, this object is registered for domain-unload disposal and
                // allocates its own block, which `Free_sdyalog` later releases.
                AppDomainThunks.AddNamespaceToDisposeList(this);
                sdyalog = (sDyalogInterfaces *)Module1.AllocAndInitSDyalogForDLL(
                    _hDyalog, null);
                bFree_sdyalog = true;
            }
            try
            {
            string binpath = GetSourceFileAttribute(ass);
            if (binpath != null)
                path = Path.GetFileName(binpath);
            else
                path = ass.GetName().Name;
            GetWorkspace(ass, type, wsName, path, Interpreter);
            }
            catch(Exception exc)
            {
                // The library and the block are released on failure only when this object loaded
                // them for itself. A shared interpreter keeps its library.
                if (null == Interpreter) { Module1.FreeLibrary( _hDyalog); _hDyalog = null; Free_sdyalog(); }
                throw exc;
            }
            // `idx_class` is set while the workspace loads. The constructor treats a return of 0
            // as having no class, and then skips `init` and `cctor`.
            return idx_class;
        }
        else
        {
            throw new DyalogLoadException("Could not load Dyalog APL engine. " + oerror);
        }
    }
    /// <summary>
    /// Wraps an existing native block without loading anything. The block is never freed by this
    /// object.
    /// </summary>
    public ToDyalog(IntPtr sd, IntPtr ptrs, int _idx_class, int dbg)
    {
        this.idx_class = _idx_class;
        this._ptrs = ptrs;
        this.debug = dbg;
        sdyalog = (sDyalogInterfaces *)sd;
        bFree_sdyalog = false;
    }
    public ToDyalog(IntPtr sd, IntPtr ptrs, int _idx_class, int dbg, object weaks)
    {
        this.idx_class = _idx_class;
        this._ptrs = ptrs;
        this._weaks = weaks as DyalogWeakReferences;
        this.debug = dbg;
        sdyalog = (sDyalogInterfaces *)sd;
        bFree_sdyalog = false;
    }
    public ToDyalog(Assembly ass, String assName, String wsName, int dbg, Type t, String cctor, String init, DyalogInterpreter Interpreter)
    {
        if (0 != _ToDyalog(ass, assName, wsName, dbg, t, Interpreter))
        {
            if (init != null) Call(init, null, idx_class, 0, null, null, false); // call 'init' instance method on any new objects
            if (cctor != null) Call(cctor, null, idx_class, 0, null, null, false); // call static constructor if it exists
        }
    }

    public void GetWorkspace(Assembly ass, Type type, string name, string WS, DyalogInterpreter Interpreter)
    {
        string path;
        byte[] ws;
        Type binaryAttributeType = typeof(BinaryAttribute);
        Object[] att = ass.GetCustomAttributes(binaryAttributeType, false);
        if (att.Length == 1)
        {
            //load workspace from attribute
            Load((att[0] as BinaryAttribute)._ws, ass, type, name, WS, Interpreter);
        }
        else
        {
            //load workspace from file
            path = ass.CodeBase;
            path = Path.ChangeExtension(path, ".dws");
            if (path.StartsWith("file:///"))
                path = path.Substring(8);

            FileStream sreader = File.OpenRead(path);
            ws = new byte[(int)sreader.Length];
            sreader.Read(ws, 0, (int)sreader.Length);
            sreader.Close();
            Load(ws, ass, type, name, WS, Interpreter);
        }
    }
    public void InitializeInstanceField(object obj, Type t, string fname)
    {
        Type initType = typeof(InitialFieldValue);
        // `DeclaredOnly` means only fields declared on `t` itself are found, not inherited ones.
        FieldInfo fi = t.GetField(fname, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
        try
        {
            object[] attrs = fi.GetCustomAttributes(initType, false);
            // Fields without exactly one `InitialFieldValue` attribute are left unchanged.
            if (attrs.Length == 1)
            {
                byte[] b = (attrs[0] as InitialFieldValue)._bytes;
                BinaryFormatter bf = new BinaryFormatter();
                MemoryStream ms = new MemoryStream(b);
                Object res;
                res = bf.Deserialize(ms);
                fi.SetValue(obj, res);
            }
        }
        catch (Exception e)
        {
            // Any failure is wrapped with the field name, including a field that was not found.
            throw new DyalogInitFieldException("The field " + fname + " could not be initialized", e); ;
        }
        GC.KeepAlive(this);
    }
    public object GetTriggeredField(int idx, string FieldName, Type FieldType)
    {
        object r;
        // A null value makes this call a read; `SetTriggeredField` passes the new value to the
        // same entry point.
        r = Module1.SyncAccessField(sdyalog, idx, idx_class, FieldName, null, FieldType);
        // Keeps this object reachable until the native call that uses `sdyalog` has returned.
        GC.KeepAlive(this);
        return r;
    }
    public void SetTriggeredField(int idx, string FieldName, object Value, Type FieldType)
    {
        Module1.SyncAccessField(sdyalog, idx, idx_class, FieldName, Value, FieldType);
        GC.KeepAlive(this);
    }
    /// <summary>
    /// Static counterpart of `InitializeInstanceField`; here exceptions are not wrapped and
    /// propagate as thrown.
    /// </summary>
    public void InitializeSharedField(Type t, string fname)
    {
        Type initType = typeof(InitialFieldValue);
        FieldInfo fi = t.GetField(fname, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
        object[] attrs = fi.GetCustomAttributes(initType, false);
        if (attrs.Length == 1)
        {
            byte[] b = (attrs[0] as InitialFieldValue)._bytes;
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream(b);
            Object res;
            res = bf.Deserialize(ms);
            fi.SetValue(null, res);
        }
        GC.KeepAlive(this);
    }
    public int InstanceCreate(Object inst, String init)
    {

        if (this == null)
            throw new DyalogLoadException("Dyalog APL engine was not loaded");
        int res;

        // create a weak ref to the instance
        tagGCHANDLE *gch = Module1.SaveObjectWeak(inst);
        res = Module1.SyncCreateInstance(sdyalog, idx_class, gch, 0);
        // A returned index of 0 means the workspace refused the instance. Any other value is the
        // instance index, used for the `init` call and returned to the caller.
        if (res == 0)
			throw new DyalogCreateInstanceException("Cannot create instance in APL workspace");
		DyalogInterpreter interpreter = _interpreter;
        // The interpreter, when one is shared, is told about each new instance before `init` runs.
        if (interpreter != null)
            interpreter.InternalAddInstance();
        if (init != null) Call(init, null, res, 0, null, null, false);  // call 'init' instance method  
        System.Threading.Interlocked.Increment(ref CreateCount);
        GC.KeepAlive(this);
        return res;  // allows user to look after own return value
    }
    /// <summary>
    /// Finds the native block for a generated object by checking its private `$ToDyalogInstance`
    /// field first, then `$ToDyalogStatic`. It returns the first non-null block found, or null if
    /// neither field exists or both are empty.
    /// </summary>
    public static sDyalogInterfaces * InterfacesFromObject (object obj)
    {
        FieldInfo fiTD;
        FieldInfo fiSTD;

        Type tps;
        tps = obj.GetType();
        fiTD = tps.GetField("$ToDyalogInstance", BindingFlags.Instance | BindingFlags.NonPublic);

        if (fiTD != null) {
            ToDyalog sdy = (ToDyalog)fiTD.GetValue(obj);
            if (sdy != null)
                return sdy.sdyalog;
        }
        fiSTD = tps.GetField("$ToDyalogStatic", BindingFlags.Static | BindingFlags.NonPublic);
        if (fiSTD != null)
        {
            ToDyalog sdy = (ToDyalog)fiSTD.GetValue(obj);
            if (sdy != null)
                return sdy.sdyalog;
        }
        return null;
    }
    [HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
            cancelRef();
        else
        {
            cancelRef();
        }
    }
    /// <summary>
    /// Disposal releases weak references and any owned block, then suppresses finalization so
    /// cleanup is not repeated by the collector.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
        GC.KeepAlive(this);
    }
}
