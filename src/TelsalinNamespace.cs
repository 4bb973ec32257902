/*
 * Builds, through Reflection.Emit, the IL of a generated type whose members forward to a
 * ToTelsalin helper object held in a static or an instance field of that type. Every emitter here
 * works on the shared _TypeBuilder and on field builders created elsewhere, and most of them leave
 * values on the IL evaluation stack for a following call into ToTelsalin. The order of calls
 * matters: DefineIDXGetterFunction and DefineFieldInitializers must run before any IL that calls
 * _get_idx or _InitializeInstanceFields. DefineInstanceFieldInitializers and
 * DefineSharedFieldInitializers write those bodies once the field lists are filled.
 * DefineFinalizers builds Dispose and Finalize, which share one dispose sequence.
 */
using System.Runtime.InteropServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Reflection.Emit;
using Microsoft.CSharp;

using System.Diagnostics.SymbolStore;
using System.Windows.Markup;
using TelsalinNet;

partial class TelsalinNamespace
{

/*
Internal state
*/
public static Assembly WindowsBase;
public static bool TriedWindowsBase = false;


/****
***  Built-in type definitions
****/



public bool				and_interpreter;
/// <summary>
/// The type under construction; every Define and Emit method below adds to it or refers to it
/// through Ldtoken.
/// </summary>
public TypeBuilder   _TypeBuilder;
/// <summary>
/// When this is null, DefineFinalizers creates and fills its own $Dispose method; otherwise
/// Finalize calls this builder and its body is left to the caller.
/// </summary>
public MethodBuilder _IDisposable_Dispose;
public Hashtable      _PropDictionary;
public Hashtable      _DependencyPropDictionary;
public string        _Name;
public FieldBuilder  _StaticToTelsalinField;
public FieldBuilder  _InstanceToTelsalinField;
/// <summary>
/// Instance int field that receives the value returned by ToTelsalin.InstanceCreate in the
/// constructor; EmitIDXGetterCall and the dispose IL read it.
/// </summary>
public FieldBuilder _idxBuilder;
/// <summary>
/// Set to 0 by the constructor IL and to 1 after InstanceDispose has run, and passed to
/// InstanceDispose as its last argument.
/// </summary>
public FieldBuilder _disposedBuilder;
public MethodBuilder _get_idx;
public MethodBuilder _InitializeInstanceFields;
public MethodBuilder _InitializeSharedFields;
public AssemblyBuilder _AssemblyBuilder;
public TypeBuilder   _LocalBridgeLoader;
/// <summary>
/// Nonzero selects the four-argument, pointer-based ToTelsalin constructor in EmitConstructorBody;
/// zero selects the constructor that takes an interpreter argument.
/// </summary>
public int	_ptrs;
public int	_idxTemplate;
public int	_debug;
public int	_dynamic;
public int	_had_error;
public AssemblyCache          _AssemblyCache;
public Hashtable               _NamespaceDictionary;
public unsafe sTelsalinInterfaces * sdyalog;

public 	ArrayList        _EventTypes;
/// <summary>
/// Both lists are read with an "as FieldBuilder" cast, so any entry that is not a FieldBuilder
/// reaches the emitters as null.
/// </summary>
public ArrayList           _InitializedInstanceFields;
public ArrayList           _InitializedSharedFields;
public int _HasConstructor;
public int _HasClassConstructor;
/// <summary>
/// Guard used by AddDefaultMember so the type gets at most one DefaultMemberAttribute.
/// </summary>
public int _HasDefaultMember;
/// <summary>
/// Bit 16 (mask 0x10000) marks the type as an interface; IsInterface and InterfaceAttributes both
/// test it.
/// </summary>
public uint _nsr_flags;
/// <summary>
/// Returns 1 or 0, never another value; for example 0x10003 shifted right by 16 is 1, and 1 &amp; 1
/// gives 1.
/// </summary>
public uint IsInterface()
{
	return (_nsr_flags >> 16) & 1;
}

public Type tPropertyChangedCallback;
public Type tCoerceValueCallback;
public Type tValidateValueCallback;
public Type tPropertyMetadata;
public Type tDependencyProperty;
public Type tDependencyObject;
public Type tDependencyPropertyChangedEventArgs;

/// <summary>
/// Emits IL that leaves one int on the stack: the idx field when it is nonzero, otherwise the
/// result of calling $get_idx on this. $get_idx must already be defined, because emitting a call to
/// a null method throws.
/// </summary>
public void EmitIDXGetterCall(ILGenerator IL)
{
    Label MethodLabel = IL.DefineLabel();
    Label EndLabel = IL.DefineLabel();
    IL.Emit(OpCodes.Ldarg_0);
    IL.Emit(OpCodes.Ldfld, _idxBuilder);
    IL.Emit(OpCodes.Ldc_I4_0);
    IL.Emit(OpCodes.Ceq);
    IL.Emit(OpCodes.Brtrue, MethodLabel);
    IL.Emit(OpCodes.Ldarg_0);
    IL.Emit(OpCodes.Ldfld, _idxBuilder);
    IL.Emit(OpCodes.Br, EndLabel);
    IL.MarkLabel(MethodLabel);
    IL.Emit(OpCodes.Ldarg_0);
    IL.Emit(OpCodes.Callvirt, _get_idx);
    IL.MarkLabel(EndLabel);
	// Keeps this generator object reachable until this point; the same call ends nearly every
	// method below.
	GC.KeepAlive(this);
}

public void DefineIDXGetterFunction()
{
    // Private virtual method returning int; EmitIDXGetterCall calls it through Callvirt.
    _get_idx = _TypeBuilder.DefineMethod("$get_idx", MethodAttributes.Private | MethodAttributes.Virtual, typeof(int), null);
    ILGenerator IL = _get_idx.GetILGenerator();
    IL.Emit(OpCodes.Ldarg_0);
    IL.Emit(OpCodes.Ldfld, _idxBuilder);
    IL.Emit(OpCodes.Ret);
    GC.KeepAlive(this);
}

public void DefineFieldInitializers()
{
    // Only the method signatures are declared here; DefineInstanceFieldInitializers and
    // DefineSharedFieldInitializers write the bodies, and each must run once before the type is
    // created.
    _InitializeInstanceFields = _TypeBuilder.DefineMethod("$InitializeInstanceFields", MethodAttributes.Private, null, null);
    _InitializeSharedFields = _TypeBuilder.DefineMethod("$InitializeSharedFields", MethodAttributes.Static | MethodAttributes.Private, null, null);
    GC.KeepAlive(this);
}

/**
*** Used by nested Namespace Classes
***
***/
public unsafe TelsalinNamespace(sTelsalinInterfaces * _telsalin, tagGCHANDLE * hac)
    {
    // The constructor starts with an empty namespace dictionary. The assembly cache it creates is
    // later used by OverrideInterfaceMethod to resolve interface type names.
    _NamespaceDictionary = new Hashtable();
	sdyalog = _telsalin;
	_AssemblyCache = Module1.FilteredAssemblyCache(hac, null, 1);
    GC.KeepAlive(this);
    }

public unsafe Type GetActiveType(Hashtable _NamespaceDictionary, Pocket * p, ulong flags, Type tDefault, char * desc)
{
// Forwards to the overload with the same arguments and a trailing 1.
return GetActiveType(_NamespaceDictionary, p, flags, tDefault, desc, 1);
}

public MethodAttributes InterfaceAttributes()
{
	// PrivateScope is 0, so the result is either Abstract alone, when bit 0x10000 of _nsr_flags is
	// set, or no bits at all.
	MethodAttributes attr = MethodAttributes.PrivateScope;
    return ((((_nsr_flags) & 0x10000) != 0) ? (attr | MethodAttributes.Abstract) : attr);
}

public MethodBuilder TypeBuilder_DefineOverrideMethod(TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes)
{
	// NewSlot gives the override a fresh vtable slot.
	MethodBuilder retval = _TypeBuilder.DefineMethod(name, 
	InterfaceAttributes() | MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, 
	Result, ArgTypes);
	GC.KeepAlive(this);
	return retval;
}


public MethodBuilder TypeBuilder_DefineVirtualMethod(TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes) {
	MethodBuilder retval = _TypeBuilder.DefineMethod(name, 
	InterfaceAttributes() | MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig, 
	Result, ArgTypes);
	GC.KeepAlive(this);
	return retval;
}

public MethodBuilder TypeBuilder_DefineMethod(TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes)
{
	MethodBuilder retval = _TypeBuilder.DefineMethod(name, 
	InterfaceAttributes() | MethodAttributes.Public | MethodAttributes.HideBySig, 
	Result, ArgTypes);
	GC.KeepAlive(this);
	return retval;
}

public MethodBuilder TypeBuilder_DefineFamilyMethod(TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes)
{
	MethodBuilder retval = _TypeBuilder.DefineMethod(name, 
	InterfaceAttributes() | MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig,
	Result, ArgTypes);
	GC.KeepAlive(this);
	return retval;
}

public MethodBuilder TypeBuilder_DefinePrivateMethod(TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes)
{        
          
	// Private and virtual together; the abstract bit is still added for interfaces.
	MethodBuilder retval = _TypeBuilder.DefineMethod(name,
	InterfaceAttributes() | MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.HideBySig,
	Result, ArgTypes);
	GC.KeepAlive(this);
	return retval;
}

public MethodBuilder TypeBuilder_DefineStaticMethod(TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes)
{
	// Static methods skip InterfaceAttributes, so they are never abstract.
	MethodBuilder retval = _TypeBuilder.DefineMethod(name, 
	MethodAttributes.Public | MethodAttributes.Static, 
	Result, ArgTypes);
	GC.KeepAlive(this);
	return retval;
}
        
public ConstructorBuilder TypeBuilder_DefineConstructor(TypeBuilder _TypeBuilder, Type[] ArgTypes)
{
	// Every generated constructor is public with the standard calling convention; the body is
	// emitted separately, for example by EmitBaseConstructor and EmitConstructorBody.
	ConstructorBuilder retval = _TypeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, ArgTypes);
	GC.KeepAlive(this);
	return retval;
}



public void AddSynchronization()
{
	
}

/// <summary>
/// Only the first name passed in is recorded; later calls do nothing once _HasDefaultMember is 1.
/// </summary>
public void AddDefaultMember(string name)
{
	if (0 == _HasDefaultMember){
		object [] values = { name };
		Type [] params0 = new Type[1];
		params0[0] = typeof( string );
		var attr_builder = new CustomAttributeBuilder(typeof(System.Reflection.DefaultMemberAttribute).GetConstructor(params0), values);
		_TypeBuilder.SetCustomAttribute(attr_builder);
		_HasDefaultMember = 1;
	}
}

/// <summary>
/// Looks up a parameterless base constructor, public or not, and emits a call to it on this.
/// Returns 1 when one was found and 0 when no IL was emitted.
/// </summary>
public int EmitBaseConstructor(TypeBuilder tb, ILGenerator IL)
{
	Type t = tb.BaseType;
	ConstructorInfo bconstr;
	Type [] params0 = Utils.EmptyTypeArray;
	ParameterModifier[] p = new ParameterModifier[0];
	t.ToString();	// DEBUG
	
	bconstr =  t.GetConstructor(BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic, null, params0, p);
	if (bconstr != null){
		IL.Emit(OpCodes.Ldarg_0);
		IL.Emit(OpCodes.Call, bconstr);
	}

	bool retval = bconstr != null;
	GC.KeepAlive(this);
	return retval ? 1 : 0;
}


/// <summary>
/// Emits the shared constructor body. First the ToTelsalin object is created and stored, then
/// instance fields are initialised, the disposed flag is cleared, and the idx field receives
/// ToTelsalin.InstanceCreate's result.
/// </summary>
public unsafe void EmitConstructorBody(ILGenerator IL, int interpreter_arg_index)
{
Type tToTelsalin = typeof(ToTelsalin);

if (_ptrs != 0){
	ConstructorInfo tc;
	Type [] c = { typeof(IntPtr), typeof(IntPtr), typeof(int), typeof(int) };
	tc = tToTelsalin.GetConstructor(c);
	// this is the target of the instance store below only.
	if (interpreter_arg_index < 0)
		IL.Emit(OpCodes.Ldarg_0);
	// The native pointer value of sdyalog is baked into the IL as a 64-bit constant, so the
	// emitted constructor only works in the process that generated it.
	IL.Emit(OpCodes.Ldc_I8, (long) sdyalog);
	IL.Emit(OpCodes.Ldc_I8, (long) _ptrs);
	IL.Emit(OpCodes.Ldc_I4, _idxTemplate);
	IL.Emit(OpCodes.Ldc_I4, _debug);
	IL.Emit(OpCodes.Newobj, tc);
	// On the pointer route, a non-negative interpreter_arg_index stores into the static field and
	// a negative one into the instance field.
	if (interpreter_arg_index >= 0){
		IL.Emit(OpCodes.Stsfld, _StaticToTelsalinField);
	}else{
		IL.Emit(OpCodes.Stfld, _InstanceToTelsalinField);
	}
}else{
	if (interpreter_arg_index >= 0){
		// The constructor signature is matched against the eight values pushed below, in the same
		// order: executing assembly, assembly name, type name, debug flag, the type (from its token), two nulls,
		// then the interpreter argument.
		Type[] c = { typeof(System.Reflection.Assembly), typeof(string), typeof(string), typeof(int), typeof(System.Type), typeof(string), typeof(string), typeof(Telsalin.TelsalinInterpreter) };
		ConstructorInfo tc = tToTelsalin.GetConstructor(c);
		// Pass 1 pushes this before the constructor arguments, so that the store emitted in pass 2
		// has a target object.
		EmitToTelsalinFieldSetter(IL, 1, interpreter_arg_index);
		MethodInfo tGetExecutingAssembly = c[0].GetMethod("GetExecutingAssembly");
		IL.Emit(OpCodes.Call, tGetExecutingAssembly);
		IL.Emit(OpCodes.Ldstr, _AssemblyBuilder.GetName().Name);
		IL.Emit(OpCodes.Ldstr, _Name);
		IL.Emit(OpCodes.Ldc_I4, _debug);
		IL.Emit(OpCodes.Ldtoken, _TypeBuilder);
		IL.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
		IL.Emit(OpCodes.Ldnull);
		IL.Emit(OpCodes.Ldnull);
		IL.Emit(OpCodes.Ldarg, (short) interpreter_arg_index);
		IL.Emit(OpCodes.Newobj, tc);
		// Pass 2 stores the new object and picks the field according to whether the interpreter
		// argument is null at run time.
		EmitToTelsalinFieldSetter(IL, 2, interpreter_arg_index);
	}
}
// Index 0 is the interpreter argument of a static method (the type initializer's): only the helper.
if (interpreter_arg_index == 0)
	return;

IL.Emit(OpCodes.Ldarg_0);
// Runs the per-field initialisers only after the ToTelsalin object exists, because each
// initialiser loads it first.
IL.Emit(OpCodes.Call, _InitializeInstanceFields);


IL.Emit(OpCodes.Ldarg_0);
EmitToTelsalinFieldGetter(IL,0);


IL.Emit(OpCodes.Ldarg_0);
IL.Emit(OpCodes.Ldc_I4, 0);
IL.Emit(OpCodes.Stfld, _disposedBuilder);

IL.Emit(OpCodes.Ldarg_0);
IL.Emit(OpCodes.Ldnull);
IL.Emit(OpCodes.Call, tToTelsalin.GetMethod("InstanceCreate"));
// Later getters and the dispose IL read the handle stored here instead of calling ToTelsalin
// again.
IL.Emit(OpCodes.Stfld, _idxBuilder);
GC.KeepAlive(this);
}


/// <summary>
/// Pushes the ToTelsalin object, this, the runtime Type of the built type and the field name, then
/// calls InitializeInstanceField. Ldtoken on the TypeBuilder resolves to the finished type at run
/// time.
/// </summary>
public void EmitInstanceFieldInitializerIL(ILGenerator IL, FieldBuilder et)
{
	MethodInfo GetTypeFromHandle = typeof(System.Type).GetMethod("GetTypeFromHandle");
	Type tToTelsalin = typeof(ToTelsalin);
	EmitToTelsalinFieldGetter(IL,0);
	IL.Emit(OpCodes.Ldarg_0);
	IL.Emit(OpCodes.Ldtoken, _TypeBuilder);
	IL.Emit(OpCodes.Call, GetTypeFromHandle);
	IL.Emit(OpCodes.Ldstr, et.Name);
	IL.Emit(OpCodes.Call, tToTelsalin.GetMethod("InitializeInstanceField"));
	GC.KeepAlive(this);
}

public void DefineInstanceFieldInitializers()
{
	// A Ret is always emitted after the loop, so an empty list yields a method that does nothing.
	IEnumerator fields = _InitializedInstanceFields.GetEnumerator();
	ILGenerator IL = _InitializeInstanceFields.GetILGenerator();

	
	if (fields.MoveNext()){
		do{
			FieldBuilder et = fields.Current as FieldBuilder;
			EmitInstanceFieldInitializerIL(IL, et);
		}
		while (fields.MoveNext());
	}
	IL.Emit(OpCodes.Ret);
	GC.KeepAlive(this);
}


public void EmitSharedFieldInitializerIL(ILGenerator IL, FieldBuilder et)
{
	MethodInfo GetTypeFromHandle = typeof(System.Type).GetMethod("GetTypeFromHandle");
	Type tToTelsalin = typeof(ToTelsalin);
	

	// Same call shape as the instance version but without this, and the helper is always taken
	// from the static field.
	IL.Emit(OpCodes.Ldsfld, _StaticToTelsalinField);
	
	
	IL.Emit(OpCodes.Ldtoken, _TypeBuilder);
	IL.Emit(OpCodes.Call, GetTypeFromHandle);
	IL.Emit(OpCodes.Ldstr, et.Name);
	IL.Emit(OpCodes.Call, tToTelsalin.GetMethod("InitializeSharedField"));
	GC.KeepAlive(this);

}

/// <summary>
/// Calls InstanceDispose with the helper object, idx, 1 and the current disposed flag, and discards
/// its result. It then sets disposed to 1, so any later call passes 1 as the last argument.
/// </summary>
public void InjectInstanceDisposeCall(ILGenerator IL)
{
Type tToTelsalin = typeof(ToTelsalin);
		EmitToTelsalinFieldGetter(IL,0);
		// arg0 lptr
		IL.Emit(OpCodes.Ldarg_0);
		IL.Emit(OpCodes.Ldfld, _idxBuilder);
		// arg1 idx
		IL.Emit(OpCodes.Ldc_I4, 1);
		// arg2 calling_dispose
		IL.Emit(OpCodes.Ldarg_0);
		IL.Emit(OpCodes.Ldfld, _disposedBuilder);
		IL.Emit(OpCodes.Call, tToTelsalin.GetMethod("InstanceDispose"));
		// result
		IL.Emit(OpCodes.Pop);
		IL.Emit(OpCodes.Ldarg_0);
		IL.Emit(OpCodes.Ldc_I4, 1);
		IL.Emit(OpCodes.Stfld, _disposedBuilder);
		GC.KeepAlive(this);
}

/// <summary>
/// The base type's Dispose runs first, then the interpreter-side dispose, and last
/// SuppressFinalize, so Finalize will not repeat the work.
/// </summary>
public void InjectDisposeSequence(ILGenerator IL)
{
		InjectBaseDisposeCall(IL);
		InjectInstanceDisposeCall(IL);
		InjectSupressFinalize(IL);
}

/// <summary>
/// Returns the base type's method that implements IDisposable.Dispose, or null when the base does
/// not implement the interface or GetInterfaceMap throws, which is swallowed. TargetMethods[0]
/// suffices because IDisposable has a single method.
/// </summary>
public MethodInfo base_dispose()
{
	MethodInfo Dispose = null;
	if (typeof(System.IDisposable).IsAssignableFrom(_TypeBuilder.BaseType))
	{ // requires NET 1.1
		try{
		InterfaceMapping im;
		im = _TypeBuilder.BaseType.GetInterfaceMap(typeof(IDisposable));
		if ((object) im != null)
			Dispose = im.TargetMethods[0];
		}catch (Exception){

		}
	}
	GC.KeepAlive(this);
	return Dispose;
}

public bool base_disposes()
{
	bool retval = (null != base_dispose());
	GC.KeepAlive(this);
	return retval;
}

public void InjectBaseDisposeCall(ILGenerator IL)
{
	bool baseDisposes = base_disposes();
	GC.KeepAlive(this);
	if (baseDisposes)
	{
		IL.Emit(OpCodes.Ldarg_0);
		// Call, not Callvirt, invokes the base implementation directly instead of dispatching back
		// to this type's override.
		IL.Emit(OpCodes.Call,  base_dispose());
	}
	GC.KeepAlive(this);
}

public void InjectSupressFinalize(ILGenerator IL)
{
	IL.Emit(OpCodes.Ldarg_0);
	IL.Emit(OpCodes.Call, typeof(GC).GetMethod("SuppressFinalize"));
	GC.KeepAlive(this);
}

/// <summary>
/// Without a supplied Dispose, $Dispose overrides the base Dispose when that is virtual and not
/// final. Otherwise it implements IDisposable.Dispose directly with public virtual attributes.
/// Finalize is always defined and calls whichever Dispose method results.
/// </summary>
public void DefineFinalizers()
{
	ILGenerator IL;
	MethodInfo Dispose;
	MethodBuilder fnBuilder = _IDisposable_Dispose;
	ILGenerator IL2;
	MethodInfo FinalizeBase;
	
	MethodAttributes attributes;
	
	if (null == fnBuilder)
	{
		attributes = MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig;
		
		bool baseDisposes;
		baseDisposes = base_disposes();
	GC.KeepAlive(this);
	
				if (baseDisposes)
		{
		Dispose = base_dispose();
		attributes = Dispose.Attributes;
		
			// Passes only for virtual, non-final methods; a sealed override carries Virtual|Final,
			// fails the test and falls through to the IDisposable route below.
			if ((attributes & (MethodAttributes.Virtual|MethodAttributes.Final)) == (MethodAttributes.Virtual))
			{
				fnBuilder = _TypeBuilder.DefineMethod("$Dispose", Dispose.Attributes, null, null);
				_TypeBuilder.DefineMethodOverride(fnBuilder, Dispose);
			}
		}

		if (null == fnBuilder)
		{
		baseDisposes = base_disposes();
	GC.KeepAlive(this);
		// The interface is added only when the base does not already provide it.
		if (! baseDisposes) 
			_TypeBuilder.AddInterfaceImplementation(typeof(IDisposable));
		
		fnBuilder = _TypeBuilder.DefineMethod("$Dispose", attributes,  null, null);
		

		_TypeBuilder.DefineMethodOverride(fnBuilder, typeof(IDisposable).GetMethod("Dispose"));
		}
		IL = fnBuilder.GetILGenerator();
			
		InjectBaseDisposeCall(IL);
		InjectInstanceDisposeCall(IL);
		InjectSupressFinalize(IL);
		IL.Emit(OpCodes.Ret);
}

	MethodBuilder FinalizeBuilder = _TypeBuilder.DefineMethod("Finalize",
	InterfaceAttributes() | MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig,
	null, null);
	GC.KeepAlive(this);
	IL2 = FinalizeBuilder.GetILGenerator();
	
	// A failure in Dispose during finalisation is caught so that the base Finalize below still
	// runs; the catch block pops the exception object.
	IL2.BeginExceptionBlock();
	IL2.Emit(OpCodes.Ldarg_0);
	IL2.Emit(OpCodes.Call, fnBuilder);

	IL2.BeginCatchBlock(typeof(Exception));	
	IL2.Emit(OpCodes.Pop);
	IL2.EndExceptionBlock();

	// Looks up an instance Finalize on the base type, public or not; when one is found it is
	// chained after the protected dispose call.
	FinalizeBase = _TypeBuilder.BaseType.GetMethod("Finalize", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
	if (FinalizeBase != null)
	{			
		IL2.Emit(OpCodes.Ldarg_0);
		IL2.Emit(OpCodes.Call, FinalizeBase);
	}
	IL2.Emit(OpCodes.Ret);	
	GC.KeepAlive(this);
}

public void DefineSharedFieldInitializers()
{
	IEnumerator fields = _InitializedSharedFields.GetEnumerator();
	ILGenerator IL = _InitializeSharedFields.GetILGenerator();


	
	// As with instance fields, the Ret below is always emitted, even for an empty list.
	if (fields.MoveNext()){
		do{
			FieldBuilder et = fields.Current as FieldBuilder;
			EmitSharedFieldInitializerIL(IL, et);
		}
		while (fields.MoveNext());
	}
	IL.Emit(OpCodes.Ret);
	GC.KeepAlive(this);
}

public void AddWebMethodAttribute(MethodBuilder Fn)
{
	Object [] cp = Utils.EmptyObjectArray;
	Type[] noTypes = Utils.EmptyTypeArray;
	CustomAttributeBuilder attr;
	// The attribute type is resolved at run time from System.Web.Services and applied through its
	// parameterless constructor with no named values.
	attr = new CustomAttributeBuilder(
	Assembly.LoadWithPartialName("System.Web.Services").GetType("System.Web.Services.WebMethodAttribute").GetConstructor(noTypes), cp);
	
	Fn.SetCustomAttribute(attr);
	GC.KeepAlive(this);
}

/// <summary>
/// For example, "IFoo.Bar" with flag bit 16 gives "get_Bar", and with full set gives
/// "IFoo.get_Bar". Without a dot, LastIndexOf returns -1, so the whole name is used and the prefix
/// added for full is empty. An existing get_ or set_ prefix is not doubled.
/// </summary>
public string GetPropertyAccessorName(string name, ulong flags, bool full)
{
int name_separator = name.LastIndexOf('.');
string retval = name.Substring(name_separator + 1);

if ((flags & 8) != 0)
	if (! retval.StartsWith("set_"))
	retval = "set_" + retval;
	
if ((flags & 16) != 0)
	if (! retval.StartsWith("get_"))
	retval = "get_" + retval;
	
if (full)
	retval  = name.Substring(0, name_separator + 1) +  retval;

GC.KeepAlive(this);
return retval;
}

/// <summary>
/// Splits name at its last dot into a type name and a member name, resolves the type through
/// _AssemblyCache and maps fnBuilder onto the matching accessor. Returns false when the type or
/// method is not found. The name must contain a dot; with none, Substring(0, -1) throws.
/// </summary>
public bool OverrideInterfaceMethod(MethodInfo fnBuilder, string name, ulong flags, Type[] ArgTypes)
{
Type	ty;
MethodInfo mi;
bool retval = false;
string s,s2;
int name_separator = name.LastIndexOf('.');
s2 = name.Substring(0, name_separator);
s = GetPropertyAccessorName(name, flags, false);
ty = Module1._IsType(_AssemblyCache, s2);
if (null != ty)
{
	mi = ty.GetMethod(s, ArgTypes);
	if (mi != null){
		_TypeBuilder.DefineMethodOverride(fnBuilder, mi);
		retval = true;
	}
}
GC.KeepAlive(this);
return retval;
}



/// <summary>
/// For a virtual method that hides a base method with the same name and argument types, defines a
/// non-virtual $BASE&lt;name&gt; method that calls the base version directly, so the base code
/// stays reachable after the override.
/// </summary>
public void EmitBaseDefinitionCall(MethodBuilder fnBuilder, Type[] ArgTypes)
{
if ((fnBuilder.Attributes & MethodAttributes.Virtual) != 0){

	MethodInfo BaseMi = _TypeBuilder.BaseType.GetMethod(fnBuilder.Name, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic, null, ArgTypes, null);
if (BaseMi != null){
	ILGenerator IL;
	int i;
	string s = "$BASE" + fnBuilder.Name;
	MethodAttributes attr = fnBuilder.Attributes;
	attr = attr & ~MethodAttributes.Virtual;

	IL = _TypeBuilder.DefineMethod(s, attr, fnBuilder.ReturnType, ArgTypes).GetILGenerator();
	// The loop runs ArgTypes.Length + 1 times, because argument 0 is this; two parameters give
	// ldarg 0, 1 and 2.
	for(i=0; (i <= ArgTypes.Length); i++)
	IL.Emit(OpCodes.Ldarg, (short) i);

	IL.Emit(OpCodes.Call, BaseMi);
	IL.Emit(OpCodes.Ret);
}
}
GC.KeepAlive(this);
}


/// <summary>
/// Leaves one ToTelsalin reference on the stack. A nonzero static_member reads the static field
/// only; otherwise the instance field is used when it is non-null and the static field when it is
/// not.
/// </summary>
public void EmitToTelsalinFieldGetter(ILGenerator IL, byte static_member)
{ 

	if (static_member != 0)
	{
		IL.Emit(OpCodes.Ldsfld, _StaticToTelsalinField);
	}else{
		Label LabelExit = IL.DefineLabel();
		Label LabelNonStatic = IL.DefineLabel();

		IL.Emit(OpCodes.Ldarg_0);
		IL.Emit(OpCodes.Ldfld, _InstanceToTelsalinField);
		IL.Emit(OpCodes.Ldnull);
		IL.Emit(OpCodes.Cgt_Un);
		IL.Emit(OpCodes.Brtrue_S, LabelNonStatic);
		
		IL.Emit(OpCodes.Ldarg_0);
		IL.Emit(OpCodes.Ldfld, _StaticToTelsalinField);
		IL.Emit(OpCodes.Br_S, LabelExit);
		
		IL.MarkLabel(LabelNonStatic);
		IL.Emit(OpCodes.Ldarg_0);
		IL.Emit(OpCodes.Ldfld, _InstanceToTelsalinField);
		IL.MarkLabel(LabelExit);
	}
	GC.KeepAlive(this);
}

/// <summary>
/// The two passes bracket the emission of the value. Pass 1 pushes this and pass 2 stores the
/// value, into the instance field when the interpreter argument is non-null and into the static
/// field otherwise. Any other pass value emits nothing.
/// </summary>
public void EmitToTelsalinFieldSetter(ILGenerator IL, int pass, int interpreter_arg_index)
{
	if (pass == 1)
	{
		IL.Emit(OpCodes.Ldarg_0);
	}else if (pass == 2){
		Label LabelInstance = IL.DefineLabel();
		Label LabelExit = IL.DefineLabel();
		IL.Emit(OpCodes.Ldarg, (short) interpreter_arg_index);
		IL.Emit(OpCodes.Ldnull);
		IL.Emit(OpCodes.Cgt_Un);
		IL.Emit(OpCodes.Brtrue_S, LabelInstance);		
		IL.Emit(OpCodes.Stfld, _StaticToTelsalinField);
		IL.Emit(OpCodes.Br_S, LabelExit);
				
		IL.MarkLabel(LabelInstance);
		IL.Emit(OpCodes.Stfld, _InstanceToTelsalinField);
		IL.MarkLabel(LabelExit);		
	}
	GC.KeepAlive(this);
}

/// <summary>
/// Defines get_&lt;name&gt;, which passes the helper object, idx, the field name and the field's
/// Type to GetTriggeredField. For value types the object result is converted back with Unbox_Any;
/// reference types are returned as they are.
/// </summary>
public unsafe MethodBuilder DefineTriggeredGetter(NETFIELDINFO * fld, string name, Type FieldType)
{
	ILGenerator IL;
	MethodAttributes attr = MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName;
	MethodBuilder mb = _TypeBuilder.DefineMethod("get_" + name, attr, FieldType, null);
	IL = mb.GetILGenerator();
	EmitToTelsalinFieldGetter(IL,0);
	EmitIDXGetterCall(IL);
	IL.Emit(OpCodes.Ldstr, name);
	MethodInfo GetTypeFromHandle = typeof(Type).GetMethod("GetTypeFromHandle");
	IL.Emit(OpCodes.Ldtoken, FieldType);
	IL.Emit(OpCodes.Call, GetTypeFromHandle);
	MethodInfo GetTriggeredField = typeof(ToTelsalin).GetMethod("GetTriggeredField");
	IL.Emit(OpCodes.Call, GetTriggeredField);
	if (FieldType.IsValueType)
		IL.Emit(OpCodes.Unbox_Any, FieldType);
	IL.Emit(OpCodes.Ret);
	GC.KeepAlive(this);
	return mb;
}

/// <summary>
/// Defines set_&lt;name&gt; with one parameter of the field type. The field name, the incoming
/// value and the field's Type are forwarded to SetTriggeredField.
/// </summary>
public unsafe MethodBuilder DefineTriggeredSetter(NETFIELDINFO * fld, string name, Type FieldType)
{
	ILGenerator IL;
	Type[] params0 = { FieldType };
	MethodBuilder mb = _TypeBuilder.DefineMethod("set_" + name, MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName, 
	null, params0);
	IL = mb.GetILGenerator();
	EmitToTelsalinFieldGetter(IL,0);
	EmitIDXGetterCall(IL);
	IL.Emit(OpCodes.Ldstr, name);
	IL.Emit(OpCodes.Ldarg_1);
	if (FieldType.IsValueType)
		IL.Emit(OpCodes.Box, FieldType);
	MethodInfo GetTypeFromHandle = typeof(Type).GetMethod("GetTypeFromHandle");
	IL.Emit(OpCodes.Ldtoken, FieldType);
	IL.Emit(OpCodes.Call, GetTypeFromHandle);
	MethodInfo SetTriggeredField = typeof(ToTelsalin).GetMethod("SetTriggeredField");
	IL.Emit(OpCodes.Call, SetTriggeredField);
	IL.Emit(OpCodes.Ret);
	GC.KeepAlive(this);
	return mb;
}


}
