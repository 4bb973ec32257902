/*
 * Supports the bridge between .NET and the interpreter. MakeDataType builds row types at run time,
 * each deriving from a given base type, and DefineRowProperties emits each type's static
 * descriptor and its MyProperties override. Small static helpers pass interpreter output to the
 * host, report whether the interpreter is loaded, and free native blocks. Below them come the
 * bridge's exception types, the app-domain thunk wrappers, and ByRef, which holds a value passed
 * by reference and can write it back into an original array.
 */
using System;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;
using Telsalin.Data;
using TelsalinNet;
using System.Reflection.Emit;
using Telsalin;
#pragma warning disable 1570, 1591

internal partial class Module1 {

	/// <summary>
	/// prop_names and prop_types are parallel arrays and must have equal length, since each name is
	/// read with the type at the same index.
	/// </summary>
	internal static void DefineRowProperties(TypeBuilder _TypeBuilder, Type btype, string[] prop_names, Type[] prop_types) {

		ILGenerator ILGen_;

		FieldInfo descriptorField;

		int i;

		int j;

		int k;

		ILGenerator overrideIL;

		MethodBuilder MethodBuilder_;

		FieldInfo FieldInfo_names;

		FieldInfo FieldInfo_types;

		MethodInfo method;

		method = typeof(Type).GetMethod("GetTypeFromHandle");

		for (i = 0; i < prop_names.Length; i++) {
			DefineItemProperty(_TypeBuilder, btype, i, prop_names[i], prop_types[i]);
		}

		// The emitted static initializer runs once per generated type. It builds one descriptor
		// for the type and fills in its name and type arrays.
		ConstructorBuilder ConstructorBuilder_ = _TypeBuilder.DefineTypeInitializer();

		descriptorField = _TypeBuilder.DefineField("_property_descriptor", typeof(DyalogRowPropertyDescriptor), FieldAttributes.Private | FieldAttributes.Static);

		FieldInfo_names = typeof(DyalogRowPropertyDescriptor).GetField("_prop_names", BindingFlags.Instance | BindingFlags.Public);

		FieldInfo_types = typeof(DyalogRowPropertyDescriptor).GetField("_prop_types", BindingFlags.Instance | BindingFlags.Public);

		ILGen_ = ConstructorBuilder_.GetILGenerator();
		// The new descriptor is stored in the static field and then loaded again, so that it is on
		// the stack as the target of the stfld that follows.
		ILGen_.Emit(OpCodes.Newobj, typeof(DyalogRowPropertyDescriptor).GetConstructor(TelsalinNet.Utils.EmptyTypeArray));
		ILGen_.Emit(OpCodes.Stsfld, descriptorField);
		ILGen_.Emit(OpCodes.Ldsfld, descriptorField);
		ILGen_.Emit(OpCodes.Ldc_I4, prop_names.Length);
		ILGen_.Emit(OpCodes.Newarr, typeof(String));
		ILGen_.Emit(OpCodes.Stfld, FieldInfo_names);

		// For each index j, this loads the descriptor's name array, then j, then the literal name,
		// and stores with stelem.ref; this mirrors prop_names into the descriptor.
		for (j = 0; j < prop_names.Length; j++) {
			ILGen_.Emit(OpCodes.Ldsfld, descriptorField);
			ILGen_.Emit(OpCodes.Ldfld, FieldInfo_names);
			ILGen_.Emit(OpCodes.Ldc_I4, j);
			ILGen_.Emit(OpCodes.Ldstr, prop_names[j]);
			ILGen_.Emit(OpCodes.Stelem_Ref);
		}

		ILGen_.Emit(OpCodes.Ldsfld, descriptorField);
		ILGen_.Emit(OpCodes.Ldc_I4, prop_names.Length);
		ILGen_.Emit(OpCodes.Newarr, typeof(Type));
		ILGen_.Emit(OpCodes.Stfld, FieldInfo_types);

		for (k = 0; k < prop_names.Length; k++) {
			ILGen_.Emit(OpCodes.Ldsfld, descriptorField);
			ILGen_.Emit(OpCodes.Ldfld, FieldInfo_types);
			ILGen_.Emit(OpCodes.Ldc_I4, k);
			// ldtoken yields a runtime type handle, not a Type, so GetTypeFromHandle turns it into
			// the Type object that the array holds.
			ILGen_.Emit(OpCodes.Ldtoken, prop_types[k]);
			ILGen_.Emit(OpCodes.Call, method);
			ILGen_.Emit(OpCodes.Stelem_Ref);
		}

		ILGen_.Emit(OpCodes.Ret);

		// The override is public, as GetMethod needs of the base method. It returns the shared
		// static descriptor.
		MethodBuilder_ = _TypeBuilder.DefineMethod("MyProperties", MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.SpecialName, typeof(DyalogRowPropertyDescriptor), TelsalinNet.Utils.EmptyTypeArray);
		_TypeBuilder.DefineMethodOverride(MethodBuilder_, btype.GetMethod("MyProperties"));

		overrideIL = MethodBuilder_.GetILGenerator();
		overrideIL.Emit(OpCodes.Ldsfld, descriptorField);
		overrideIL.Emit(OpCodes.Ret);
	}

	/// <summary>
	/// Returns null when assembly is null, or the Type that FindTypeWithProperties returns, or a
	/// newly created type. Each new type goes in its own dynamic module of the assembly.
	/// </summary>
	internal unsafe static Type MakeDataType(DATA_HANDLER_INFO* info, Type btype, AssemblyBuilder assembly, string name_root, int nprops) {

		StringBuilder stringBuilder;

		Type typeFromModule;

		ILGenerator ILGen_;

		TypeBuilder TypeBuilder_;

		string[] names;

		Type[] types;

		string typeName;

		types = null;
		names = null;
		typeFromModule = null;

		if (assembly != null) {

			Type[] moduleTypes = ModuleTypes(assembly);
			types = null;
			names = null;

			// names and types are reset to null and then filled by reference before
			// FindTypeWithProperties is asked for a matching type that already exists.
			GetPropsFromNames(info, ref names, ref types, nprops);
			typeFromModule = FindTypeWithProperties(moduleTypes, names, types);

			if (null == typeFromModule) {

				stringBuilder = new StringBuilder();
				// The name is made unique by the current number of types in the assembly, as eight
				// hex digits. For example, root "Row" with 26 existing types gives "Row_0000001a"
				// and the module "Row_0000001a_module".
				stringBuilder.AppendFormat("{0}_{1:x8}", name_root, moduleTypes.Length);
				typeName = stringBuilder.ToString();
				stringBuilder.Length = 0;

				stringBuilder.AppendFormat("{0}_module", typeName);

				ModuleBuilder moduleBuilder = assembly.DefineDynamicModule(stringBuilder.ToString());

				TypeBuilder_ = moduleBuilder.DefineType(typeName, TypeAttributes.Public, btype);

				// The emitted public parameterless constructor only calls the base type's
				// parameterless constructor, so btype must have one.
				ILGen_ = TypeBuilder_.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, TelsalinNet.Utils.EmptyTypeArray).GetILGenerator();
				ILGen_.Emit(OpCodes.Ldarg_0);
				ILGen_.Emit(OpCodes.Call, btype.GetConstructor(TelsalinNet.Utils.EmptyTypeArray));
				ILGen_.Emit(OpCodes.Ret);

				DefineRowProperties(TypeBuilder_, btype, names, types);

				typeFromModule = TypeBuilder_.CreateType();
			}
		}

		return typeFromModule;
	}

	/// <summary>
	/// The result is marshalled as a single byte. A null interpreter counts as still loaded.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool DyalogInterpreter_CheckStillLoaded(
		Telsalin.TelsalinInterpreter interpreter
	) {
		bool result;
		if (null != interpreter) {
			result = interpreter.IsLoaded();
		} else {
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Output is dropped when no interpreter is given. ch points to count int-sized characters.
	/// </summary>
	internal static unsafe void DyalogInterpreter_SendOutput(Telsalin.TelsalinInterpreter interpreter, int* ch, int count)
	{
		if (null != interpreter) {
			interpreter.ReceiveOutput(ch, count);
		}
	}

	/// <summary>
	/// lp must point to memory that Marshal.AllocHGlobal allocated, and it must not be used after
	/// this call.
	/// </summary>
	internal static unsafe void FreeLocalp(LOCALP* lp) {
		Marshal.FreeHGlobal((IntPtr) lp);
	}
}

namespace Telsalin.Data {
	[Serializable]
	public class DataException : Exception {
		public DataException(string msg) :
			base(msg) { }
	}
}

namespace Telsalin.Markup {
	[Serializable]
	public class MarkupException : Exception {
		public MarkupException(string msg) :
			base(msg) { }
	}
}

namespace Telsalin {
	[Serializable]
	public class WSFULLException : Exception {
		public WSFULLException() :
			base("A WS_FULL occurred during the operation") { }
	}
}

[Serializable]
internal class DyalogNoConversionException : Exception {
	public DyalogNoConversionException(string msg) :
		base(msg) { }
}

[Serializable]
public class DyalogLoadException : Exception {
	public unsafe DyalogLoadException(char* msg) :
		this(new String(msg)) { }

	public DyalogLoadException(string msg) :
		base(msg) { }
}

[Serializable]
public class DyalogErrorException : Exception {
	public DyalogErrorException(string msg) :
		base(msg) {
		// en starts at zero; callers may set it afterwards because it is a public field.
		en = 0;
	}

	public DyalogErrorException(string msg, Exception inner) :
		base(msg, inner) { }

	public int en;
}

[Serializable]
public class DyalogSyserrorException : Exception {
	public DyalogSyserrorException() {
	}

	/// <summary>
	/// The code appears both in the message and in the public code field, so a syserror of 999
	/// reads "A syserror 999 occurred".
	/// </summary>
	public DyalogSyserrorException(int code_) :
		base(string.Format("A syserror {0} occurred", code_)) {
		code = code_;
	}

	public int code;
}

[Serializable]
public class DyalogHadSyserrorException : Exception {
	public DyalogHadSyserrorException(Exception inner) :
		base("Interpreter not accessible after a syserror", inner) { }
}

[Serializable]
public class DyalogUnloadedException : Exception {
	public DyalogUnloadedException() :
		base("The interpreter has been unloaded") { }
}

namespace Telsalin.TypeConverters {
	[Serializable]
	public class ConversionException : Exception {
		public ConversionException(Exception inner)
			: base("An exception occurred during the conversion", inner) { }
	}
}

/// <summary>
/// Deriving from MarshalByRefObject makes calls from another app domain go through a proxy instead
/// of copying the object.
/// </summary>
public class ToDyalogDelegatesWrapper : System.MarshalByRefObject {
	public long GetThunksAndStick() {
		return AppDomainThunksImplementation.Thunks;
	}

	public unsafe void SetHostSDyalog(nint idyalog) {
		Module1.DataMarkupSetHostSDyalog((sDyalogInterfaces*) idyalog);
		// KeepAlive keeps the wrapper reachable until the native call has returned.
		GC.KeepAlive(this);
	}
}

public class AppDomainThunks {
	public static long Thunks => AppDomainThunksImplementation.Thunks;

	/// <summary>
	/// Treats the Thunks value as the address of a 64-bit slot and writes zero into it.
	/// </summary>
	public static unsafe void Invalidate() {
		*(long*) AppDomainThunksImplementation.Thunks = 0L;
	}

	public static void AddNamespaceToDisposeList(INamespaceDisposer ns) {
	    AppDomainThunksImplementation.AddNamespaceToDisposeList(ns);
	}
}

namespace Telsalin {
	public class ByRef {
		private object _original;

		private object _value;

		private uint _flags;

		private Type _type;

		public static ByRef[] EmptyByRefArray;

		public object Value {
			set {
				// Flag bit 4 means the new value is copied element by element into the original
				// array. A value that is not an array leaves values null, so its Length throws
				// inside the try and becomes a ByRefException.
				if ((_flags & 4u) != 0) {
					if (_original != null && value != null) {
						Array array = _original as Array;
						Array values = value as Array;
						try {
							for (int i = 0; i < values.Length; i++) {
								array.SetValue(values.GetValue(i), i);
							}
						} catch (Exception) {
							throw new ByRefException();
						}
					} else {
						throw new ByRefException();
					}
				}
				// Value-type targets are converted with ChangeType, so a value of 3.0 stored in an
				// int ByRef becomes 3. A null value or one that cannot be converted raises
				// ByRefException.
				if (_type.IsValueType) {
					try {
						_value = System.Convert.ChangeType(value, _type);
						return;
					} catch (Exception) {
						throw new ByRefException();
					}
				}
				_value = value;
			}
			get => _value;
		}

		/// <summary>
		/// When _type was never set it falls back to object, which is not a value type, so the
		/// setter then stores values without converting them.
		/// </summary>
		public virtual void _ByRef(object v, object o, Int32 flags) {
			_value = v;
			_original = o;
			_flags = (uint) flags;
			if (_type == null)
				_type = typeof(object);
			GC.KeepAlive(this);
		}

		static ByRef() {
			EmptyByRefArray = new ByRef[0];
		}

		/// <summary>
		/// Returns null for anything that is not a ByRef.
		/// </summary>
		public static ByRef Convert(object obj) {
			return obj as ByRef;
		}

		public unsafe void SetValue(sDyalogInterfaces* sdyalog, LOCALP* lp) {
			// The first 64 bits at lp are passed as the value to convert to _type, and the result
			// goes through the Value setter with all its checks.
			Value = Module1.PockToType(sdyalog, *(long*) lp, -1, _type);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// A value that is not an array becomes a one-element vector. Elements that are not strings
		/// become null, so object[] {"a", 1} gives {"a", null}.
		/// </summary>
		public static string[] ToStringVector(object obj) {
			string[] array = null;
			try {
				if (!TelsalinNet.Utils.ObjectIsArray(obj)) {
					array = new string[1];
					array[0] = obj as string;
				} else {
					Array source = obj as Array;
					array = new string[source.Length];
					for (int i = 0; i < source.Length; i++) {
						array[i] = source.GetValue(i) as String;
					}
				}
			} catch (Exception) {
				throw new ByRefException();
			}
			return array;
		}
	}
}
