/*
 * Collects, as static members of the partial Module1, the native routines the bridge calls
 * directly, plus a few fixed-address static fields that both managed and native code can reach.
 * The routines fall into groups: Windows loader, heap, registry, file, COM and thread calls; C
 * runtime wide-string parsing and formatting; and IEEE 754 decimal128 arithmetic on 128-bit values
 * passed by value. Each handle, heap block, library reference or registry key these return belongs
 * to the caller, who must release it through the matching routine here. Decimal operations that
 * round follow the mode last set through fe_dec_setround, which persists between calls.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Windows;

internal partial class Module1
{
	/// <summary>
	/// FixedAddressValueType pins a static value-type field at one address for its whole lifetime,
	/// so native code may keep a raw pointer to it across garbage collections; every field in this
	/// group carries it.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Points to a sequence of parameterless function pointers; it is read together with the end
	/// pointer above and the count below, so all three must change together.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// Count of entries in the function-pointer sequence bounded by the two pointers above.
	/// </summary>
	[FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;

	/// <summary>
	/// Untyped native pointer kept at a fixed address so unmanaged code can read or replace it in
	/// place.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* nativeHandle;

	[FixedAddressValueType]
	internal static int nativeFlag;

	/// <summary>
	/// Progress-related state shared by every caller in the AppDomain; nothing here serializes
	/// access, so concurrent writers must coordinate among themselves.
	/// </summary>
	[FixedAddressValueType]
	internal static int progressState;

	/// <summary>
	/// Four separate Progress slots exist, so up to four progress objects can be held at once, each
	/// reached through its own field.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress firstProgress;

	[FixedAddressValueType]
	internal static Progress secondProgress;

	/// <summary>
	/// Step counter and shown flag are plain statics that the progress slots share; they are not
	/// reset per slot.
	/// </summary>
	[FixedAddressValueType]
	internal static int progressStep;

	[FixedAddressValueType]
	internal static bool progressShown;

	[FixedAddressValueType]
	internal static Progress thirdProgress;

	[FixedAddressValueType]
	internal static Progress fourthProgress;

	/// <summary>
	/// Reverses EncodePointer: a value encoded in this process decodes back to the original
	/// pointer, while a raw pointer passed in yields a different value, so only encoded values
	/// belong here.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* DecodePointer(void* _Ptr);

	/// <summary>
	/// Encodes a pointer with a per-process secret so that a stored function pointer is not held in
	/// plain form; DecodePointer must be used before calling through it.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* EncodePointer(void* _Ptr);

	/// <summary>
	/// Writes the module's path into a buffer of p2 characters and returns the count written; a
	/// path longer than the buffer is truncated and the return equals p2, so equality signals
	/// truncation.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetModuleFileNameW", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern uint GetModuleFileNameW(HINSTANCE__* p0, char* p1, uint p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_dtest", SetLastError = true)]
	internal unsafe static extern short _dtest(double* p0);

	/// <summary>
	/// Returns the default heap of the process; blocks taken from it with HeapAlloc must go back to
	/// the same heap through HeapFree.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static partial void* GetProcessHeap();

	/// <summary>
	/// Allocates p2 bytes from heap p0 with flags p1 and returns null on failure unless the flags
	/// ask for an exception instead.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static partial void* HeapAlloc(void* p0, uint p1, ulong p2);

	/// <summary>
	/// Returns nonzero on success; freeing a block from a different heap, or freeing it twice, is
	/// undefined.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static partial int HeapFree(void* p0, uint p1, void* p2);

	/// <summary>
	/// Drops one reference to a loaded module; the module unloads only when its count reaches zero,
	/// so each LoadLibraryW or counting GetModuleHandleExW needs one matching call.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static partial int FreeLibrary(HINSTANCE__* p0);

	/// <summary>
	/// Fills p2 with a module handle; unless p0 asks for an unchanged reference count, the count
	/// rises and must later be balanced by FreeLibrary.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetModuleHandleExW", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int GetModuleHandleExW(uint p0, char* p1, HINSTANCE__** p2);

	/// <summary>
	/// Formats into buffer p0 of p1 characters from format p2 and the argument list p3, returning
	/// the characters written or a negative value on failure.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int vswprintf_s(char* p0, ulong p1, char* p2, byte* p3);

	/// <summary>
	/// Returns the length of the leading run of p0 holding no character from p1; for "key=value"
	/// with set "=" it returns 3.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static partial ulong wcscspn(char* p0, char* p1);

	/// <summary>
	/// Blocks from malloc are released only through free below, never through HeapFree or another
	/// allocator.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "malloc", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* malloc(ulong p0);

	/// <summary>
	/// Compares at most p2 characters and stops early at a terminator; zero means equal over that
	/// span.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static partial int wcsncmp(char* p0, char* p1, ulong p2);

	/// <summary>
	/// Character conversions take and return 16-bit values, so only UTF-16 code units map, not
	/// surrogate pairs.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static partial ushort towupper(ushort p0);

	/// <summary>
	/// Returns a pointer into p0 at the last occurrence of p1, or null when absent; wcschr below
	/// finds the first instead.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static partial char* wcsrchr(char* p0, [MarshalAs(UnmanagedType.U2)] char p1);

	/// <summary>
	/// Writes p0 in radix p2 into p1; a buffer of 33 characters covers the longest case, a negative
	/// value in radix 2.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static partial char* _ltow(int p0, char* p1, int p2);

	/// <summary>
	/// Returns the length of the leading run made only of characters in p1; for "  x" with set " "
	/// it returns 2.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static partial ulong wcsspn(char* p0, char* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static partial char* wcsstr(char* p0, char* p1);

	/// <summary>
	/// Parses a double and sets p1 to the first unparsed character; when p1 equals p0 afterwards,
	/// nothing was read.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static partial double wcstod(char* p0, char** p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static partial char* _itow(int p0, char* p1, int p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static partial char* wcschr(char* p0, [MarshalAs(UnmanagedType.U2)] char p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static partial int iswalpha(ushort p0);

	/// <summary>
	/// Splits p0 in place by writing terminators over delimiters; p2 carries the position between
	/// calls, so a null p0 continues the earlier scan and p0 must stay writable.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static partial char* wcstok(char* p0, char* p1, char** p2);

	/// <summary>
	/// Returns a pointer to the first character of p0 that appears in p1, or null when none does.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static partial char* wcspbrk(char* p0, char* p1);

	/// <summary>
	/// Copies at most p2 characters and pads with terminators; when the source is p2 or longer the
	/// result is left unterminated.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static partial char* wcsncpy(char* p0, char* p1, ulong p2);

	/// <summary>
	/// Builds a message string; when p0 requests an allocated buffer, p4 receives a pointer to
	/// memory the caller must release, and a zero return signals failure.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static partial uint FormatMessageW(uint p0, void* p1, uint p2, uint p3, char* p4, uint p5, byte** p6);

	/// <summary>
	/// Both integer parsers take base p2, with zero meaning the prefix chooses; out-of-range input
	/// clamps to the type's limit, so "99999999999" through wcstol yields 2147483647.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static partial uint wcstoul(char* p0, char** p1, int p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static partial int wcstol(char* p0, char** p1, int p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static partial ushort towlower(ushort p0);

	/// <summary>
	/// Case-insensitive counterpart of wcsncmp over at most p2 characters.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static partial int wcsnicmp(char* p0, char* p1, ulong p2);

	/// <summary>
	/// Appends at most p2 characters and always terminates, so p0 needs room for its own length
	/// plus p2 plus one.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static partial char* wcsncat(char* p0, char* p1, ulong p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "Sleep", SetLastError = true)]
	internal static extern void Sleep(uint p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static partial uint GetCurrentThreadId();

	/// <summary>
	/// Waits up to p1 milliseconds, or forever for 0xFFFFFFFF; a return of zero means the object
	/// was signaled.
	/// </summary>
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "WaitForSingleObject", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint WaitForSingleObject(void* p0, uint p1);

	/// <summary>
	/// Fails unless thread p0 already owns a message queue, so posting before that thread has
	/// created one loses the message.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PostThreadMessageW", SetLastError = true)]
	internal static extern int PostThreadMessageW(uint p0, uint p1, ulong p2, long p3);

	/// <summary>
	/// Raises the semaphore count by p1 and stores the earlier count in p2; the call fails if the
	/// total would exceed the maximum.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ReleaseSemaphore", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int ReleaseSemaphore(void* p0, int p1, int* p2);

	[DllImport("advapi32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "RegCloseKey", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int RegCloseKey(HKEY__* p0);

	/// <summary>
	/// Registry calls return the error code directly rather than through GetLastError, with zero
	/// for success; every key opened here must be closed with RegCloseKey.
	/// </summary>
	[DllImport("advapi32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "RegOpenKeyExW", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int RegOpenKeyExW(HKEY__* p0, char* p1, uint p2, uint p3, HKEY__** p4);

	/// <summary>
	/// p5 holds the buffer size in bytes on entry and the data size on return; a buffer too small
	/// returns an error with the needed size, and string data may lack a terminator.
	/// </summary>
	[DllImport("advapi32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "RegQueryValueExW", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int RegQueryValueExW(HKEY__* p0, char* p1, uint* p2, uint* p3, byte* p4, uint* p5);

	/// <summary>
	/// Returns an HRESULT; COM must already be initialized on the calling thread.
	/// </summary>
	[DllImport("ole32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CoGetClassObject", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int CoGetClassObject(_GUID* p0, uint p1, void* p2, _GUID* p3, void** p4);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void* @new(ulong p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "free", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void free(void* p0);

	/// <summary>
	/// Copies p2 bytes so that overlapping ranges come out correct, then returns p0.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "memmove", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* memmove(void* p0, void* p1, ulong p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern int tolerant(unaligned_BID_UINT128 p0, unaligned_BID_UINT128 p1, unaligned_BID_UINT128 p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int tolint(unaligned_BID_UINT128 p0, unaligned_BID_UINT128 p1, unaligned_BID_UINT128 p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern uint unaligned_decf_isinf(unaligned_BID_UINT128 p0);

	/// <summary>
	/// Decimal values travel as 128-bit binary-integer-decimal encodings of IEEE 754 decimal128,
	/// passed by value.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static partial unaligned_BID_UINT128 unaligned_decf_from_int32(int p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern ulong unaligned_decf_to_uint64(unaligned_BID_UINT128 p0);

	/// <summary>
	/// Produces p1 significant digits of p0 into p4, storing the decimal point position in p2 and a
	/// nonzero sign flag in p3 for negatives; for 12.5 with three digits the buffer gets "125" and
	/// the position is 2.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void unaligned_decf_ecvt(unaligned_BID_UINT128 p0, int p1, int* p2, int* p3, byte* p4);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern unaligned_BID_UINT128 unaligned_decf_from_uint64(ulong p0);

	/// <summary>
	/// Comparisons return nonzero for true; any NaN operand makes gt, lt and eq all return zero.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint unaligned_decf_gt(unaligned_BID_UINT128 p0, unaligned_BID_UINT128 p1);

	/// <summary>
	/// Returns the aligned form, unlike its neighbours; p1 receives the first unparsed character,
	/// as with wcstod.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern BID_UINT128 wcstod128(char* p0, char** p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unaligned_BID_UINT128 unaligned_decf_sub(unaligned_BID_UINT128 p0, unaligned_BID_UINT128 p1);

	/// <summary>
	/// ceild128 of -2.5 gives -2 and floord128 gives -3, in any rounding mode.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern unaligned_BID_UINT128 unaligned_ceild128(unaligned_BID_UINT128 p0);

	/// <summary>
	/// Returns the current decimal rounding mode, which rintd128 and the arithmetic routines
	/// consult.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int fe_dec_getround();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unaligned_BID_UINT128 unaligned_decf_div(unaligned_BID_UINT128 p0, unaligned_BID_UINT128 p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint unaligned_decf_to_uint32(unaligned_BID_UINT128 p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint unaligned_decf_lt(unaligned_BID_UINT128 p0, unaligned_BID_UINT128 p1);

	/// <summary>
	/// The remainder keeps the dividend's sign: 7 by -3 gives 1, and -7 by 3 gives -1.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern unaligned_BID_UINT128 unaligned_fmodd128(unaligned_BID_UINT128 p0, unaligned_BID_UINT128 p1);

	/// <summary>
	/// Rounds to an integral value under the current mode: -2.5 gives -2 with round-half-even but
	/// -3 with round-half-away-from-zero.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unaligned_BID_UINT128 unaligned_rintd128(unaligned_BID_UINT128 p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static partial long unaligned_decf_to_int64(unaligned_BID_UINT128 p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unaligned_BID_UINT128 unaligned_decf_add(unaligned_BID_UINT128 p0, unaligned_BID_UINT128 p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint unaligned_decf_eq(unaligned_BID_UINT128 p0, unaligned_BID_UINT128 p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static partial double unaligned_decf_to_double(unaligned_BID_UINT128 p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unaligned_BID_UINT128 unaligned_decf_from_uint32(uint p0);

	/// <summary>
	/// Changes the mode for every later decimal operation and returns zero on success, so a caller
	/// changing it should save fe_dec_getround's value and restore it afterwards.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int fe_dec_setround(int p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int unaligned_decf_to_int32(unaligned_BID_UINT128 p0);

	/// <summary>
	/// Reads a 128-bit decimal from p0 whatever its alignment, producing the by-value form the
	/// other routines take.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern unaligned_BID_UINT128 decf_unalign(void* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern unaligned_BID_UINT128 unaligned_floord128(unaligned_BID_UINT128 p0);

	/// <summary>
	/// Returns the decimal exponent of the leading digit: 1234 gives 3 and 0.05 gives -2.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int unaligned_ilogbd128(unaligned_BID_UINT128 p0);

	/// <summary>
	/// Multiplies by ten to the power p1 without rounding digits: 5 with 2 gives 500.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unaligned_BID_UINT128 unaligned_scalbnd128(unaligned_BID_UINT128 p0, int p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern unaligned_BID_UINT128 unaligned_decf_mul(unaligned_BID_UINT128 p0, unaligned_BID_UINT128 p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint unaligned_decf_isnan(unaligned_BID_UINT128 p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unaligned_BID_UINT128 unaligned_decf_negate(unaligned_BID_UINT128 p0);

	/// <summary>
	/// Drops the fraction toward zero, so -2.7 gives -2, ignoring the rounding mode.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unaligned_BID_UINT128 unaligned_truncd128(unaligned_BID_UINT128 p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unaligned_BID_UINT128 unaligned_decf_from_double(double p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static partial unaligned_BID_UINT128 unaligned_decf_from_int64(long p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern void NativeEntry();

	/// <summary>
	/// A nonzero p2 makes the copy fail when the destination already exists, rather than
	/// overwriting it.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static partial int CopyFileW(char* p0, char* p1, int p2);

	/// <summary>
	/// Searches the directories listed in environment variable p1 for file p0 and writes the full
	/// path into p2, which must hold a maximum-length path.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_wsearchenv", SetLastError = true)]
	internal unsafe static extern void _wsearchenv(char* p0, char* p1, char* p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetCurrentProcessId", SetLastError = true)]
	internal static extern uint GetCurrentProcessId();

	/// <summary>
	/// Returns null on failure; each successful load adds a reference that FreeLibrary must
	/// release.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static partial HINSTANCE__* LoadLibraryW(char* p0);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CloseHandle", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int CloseHandle(void* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static partial int DeleteFileW(char* p0);

	/// <summary>
	/// Read immediately after the failing call, because any later native call, including runtime
	/// work between the two, can replace the thread's last-error value.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static partial uint GetLastError();

	/// <summary>
	/// Failure returns the all-ones handle value, not null, so a null check alone misses errors.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CreateFileW", SetLastError = true)]
	internal unsafe static extern void* CreateFileW(char* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6);

	/// <summary>
	/// Calls must pair with EnterCriticalSection on the same thread; nested entries need as many
	/// leaves before another thread can enter.
	/// </summary>
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LeaveCriticalSection", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "EnterCriticalSection", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ulong bmul(ulong p0, ulong p1, ulong* p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void* _getFiberPtrId();

	/// <summary>
	/// Runs the registered termination routines and flushes the C runtime without ending the
	/// process; abort below ends it at once without them.
	/// </summary>
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_cexit", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void _cexit();

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "abort", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void abort();

	/// <summary>
	/// Sets the stack-protection cookie; it has to run before any function that checks the cookie
	/// starts, or that function's check fails on return.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern void __security_init_cookie();

	[SuppressUnmanagedCodeSecurity]
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__FrameUnwindFilter", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);
}
