/*
 * Converts numbers and connects the interpreter to .NET types. Bit-level readers for double and
 * single values supply the exponent and significand used by the big-number setup. EstimatePower's
 * result is the estimated_power that InitialScaledStartValues and FixupMultiply10 take, and both
 * of them work on the same four Bignum buffers. The Decf helpers move values between the
 * decimal-float type and .NET number types. The _SenseSearch and _GetMembers overloads turn raw
 * handles and character pointers into typed calls, catch every exception, and pass their string
 * lists back by writing into a LOCALP slot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Telsalin;
using Telsalin.Markup;
using double_conversion;
using Double = double_conversion.Double;
using Single = double_conversion.Single;

internal partial class Module1
{

	internal unsafe static bool BignumLessEqual(Bignum* a, Bignum* b)
	{
		// The result depends only on the sign of BignumCompare, with zero included; BignumEqual and
		// BignumLess use the same sign test.
		return BignumCompare(a, b) <= 0;
	}

	internal unsafe static void BignumEnsureCapacity(Bignum* a, int size)
	{
	}

	internal static int HexCharValue(byte c)
	{
		// The byte cast makes the sum wrap around, so only '0' through '9' (48 to 57) give 0 to 9;
		// for example '7' (55) gives 255 before the cast, which wraps to 7.
		if ((byte)(c + 208) <= 9)
		{
			return c - 48;
		}
		// 'a' through 'f' wrap to 0 to 5, and subtracting 87 maps 'a' to 10; every other byte,
		// including 'A' through 'F', falls through to c - 55, and other characters are not
		// rejected.
		if ((byte)(c + 159) <= 5)
		{
			return c - 87;
		}
		return c - 55;
	}

	internal unsafe static void BignumAssignPower(Bignum* a, ushort @base, int exponent)
	{
		if (exponent == 0)
		{
			BignumAssignUInt32(a, 1);
		}
		else
		{
			BignumZero(a);
			int shifts = 0;
			// Factors of two are removed from @base and counted in shifts, and BignumShiftLeft
			// applies them once at the end as shifts * exponent; for @base 10 this leaves 5 with
			// shifts equal to 1.
			while ((@base & 1) == 0)
			{
				@base = (ushort)(@base >> 1);
				shifts++;
			}
			int bitSize = 0;
			for (int rest = @base; rest != 0; rest >>= 1)
			{
				bitSize++;
			}
			int mask = 1;
			// mask ends at the first power of two above exponent, and shifting it right by two
			// skips the top bit, which the starting value power = @base already covers. With
			// exponent 5 (binary 101), mask goes 1, 2, 4, 8 and then drops to 2.
			while (exponent >= mask)
			{
				mask <<= 1;
			}
			mask >>= 2;
			ulong baseValue = @base;
			ulong power = baseValue;
			bool multiplyDeferred = false;
			// This phase runs only while power fits in 32 bits, so squaring it cannot overflow 64
			// bits.
			while (mask != 0 && power <= 0xFFFFFFFFuL)
			{
				power *= power;
				if ((mask & exponent) != 0)
				{
					// The test passes when power is below 2^(64 - bitSize); because @base is below
					// 2^bitSize, the product then fits in 64 bits. Otherwise the multiply is
					// skipped and multiplyDeferred records it. Trace for 5^5: 5 squared gives 25
					// (bit 2 clear), 25 squared gives 625, bit 1 is set, so the result is 3125.
					if ((~((1L << 64 - bitSize) - 1L) & (long)power) == 0L)
					{
						power *= baseValue;
					}
					else
					{
						multiplyDeferred = true;
					}
				}
				mask >>= 1;
			}
			BignumAssignUInt64(a, power);
			// When multiplyDeferred is set, the multiply that was skipped above is applied here
			// through BignumMultiplyByUInt32, before the remaining bits of the exponent are
			// processed.
			if (multiplyDeferred)
			{
				BignumMultiplyByUInt32(a, @base);
			}
			// Any bits of the exponent still left in mask are handled on the Bignum, with
			// BignumSquare once per bit and BignumMultiplyByUInt32 when the bit is set.
			while (mask != 0)
			{
				BignumSquare(a);
				if ((mask & exponent) != 0)
				{
					BignumMultiplyByUInt32(a, @base);
				}
				mask >>= 1;
			}
			BignumShiftLeft(a, shifts * exponent);
		}
	}

	internal static byte HexCharOfValue(int value)
	{
		if (value < 10)
		{
			return (byte)(value + 48);
		}
		return (byte)(value + 55);
	}

	internal static int Max(int a, int b)
	{
		int result;
		if (a >= b)
		{
			result = a;
		}
		else
		{
			result = b;
		}
		return result;
	}

	internal static int SizeInHexChars(uint number)
	{
		// Counts hex digits by shifting four bits at a time, so 0x1A3 gives 3 and zero gives 0
		// digits rather than 1.
		int digits = 0;
		if (number != 0u)
		{
			do
			{
				number >>= 4;
				digits++;
			}
			while (number != 0u);
		}
		return digits;
	}

	internal static int Min(int a, int b)
	{
		int result;
		if (a >= b)
		{
			result = b;
		}
		else
		{
			result = a;
		}
		return result;
	}

	internal unsafe static uint* UIntVectorAt(UIntVector* a, int index)
	{
		// The first eight bytes of a hold a base address, and index is scaled by four bytes per
		// uint; ByteVectorAt and CharVectorAt apply the same pattern with a one-byte step.
		return (uint*)(*(long*)a + index * 4L);
	}

	internal unsafe static byte* ByteVectorAt(ByteVector* a, int index)
	{
		return (byte*)(*(long*)a + index);
	}

	internal unsafe static void BignumTimes10(Bignum* a)
	{
		BignumMultiplyByUInt32(a, 10u);
	}

	internal unsafe static bool BignumEqual(Bignum* a, Bignum* b)
	{
		return BignumCompare(a, b) == 0;
	}

	internal unsafe static bool BignumLess(Bignum* a, Bignum* b)
	{
		return BignumCompare(a, b) < 0;
	}

	internal unsafe static ulong DoubleAsUInt64(Double* a)
	{
		return (ulong)(*(long*)a);
	}

	internal unsafe static int DoubleExponent(Double* a)
	{
		// The mask selects the IEEE 754 exponent field. A zero field marks a denormal, which takes
		// the fixed exponent -1074. Otherwise the bias 1023 and the 52 fraction bits are
		// subtracted, so 1.0 (field 1023) gives -52.
		ulong bits = (ulong)(*(long*)a);
		if ((bits & 9218868437227405312uL) == 0L)
		{
			return -1074;
		}
		return ((int)(bits >> 52) & 2047) - 1075;
	}

	internal unsafe static ulong DoubleSignificand(Double* a)
	{
		ulong bits = (ulong)(*(long*)a);
		ulong fraction = bits & 4503599627370495uL;
		// Normal values get the implicit leading bit 2^52 added to the fraction, so 1.0 gives
		// 2^52, and 2^52 × 2^-52 = 1.
		if ((bits & 9218868437227405312uL) != 0L)
		{
			return checked(fraction + 4503599627370496L);
		}
		return fraction;
	}

	internal unsafe static bool DoubleIsDenormal(Double* a)
	{
		return (*(long*)a & 9218868437227405312L) == 0L;
	}

	internal unsafe static bool DoubleLowerBoundaryIsCloser(Double* a)
	{
		// A zero fraction on a value that is not the smallest denormal marks a power of two. The
		// gap to the next lower value is then half the gap to the next higher one.
		return (*(long*)a & 4503599627370495L) == 0L && DoubleExponent(a) != -1074;
	}

	internal unsafe static uint SingleAsUInt32(Single* a)
	{
		return (uint)(*(int*)a);
	}

	internal unsafe static int SingleExponent(Single* a)
	{
		uint bits = (uint)(*(int*)a);
		// Single-precision version of the same layout: denormals get -149, and normals subtract
		// 127 + 23 = 150 from the 8-bit exponent field.
		if ((bits & 2139095040u) == 0u)
		{
			return -149;
		}
		return (int)unchecked(bits >> 23 & 255u) - 150;
	}

	internal unsafe static uint SingleSignificand(Single* a)
	{
		uint bits = (uint)(*(int*)a);
		uint fraction = bits & 8388607u;
		if ((bits & 2139095040u) != 0u)
		{
			return checked(fraction + 8388608u);
		}
		return fraction;
	}

	internal unsafe static bool SingleIsDenormal(Single* a)
	{
		return (*(int*)a & 2139095040) == 0;
	}

	internal unsafe static bool SingleLowerBoundaryIsCloser(Single* a)
	{
		return (*(int*)a & 8388607) == 0 && SingleExponent(a) != -149;
	}

	internal static int NormalizedExponent(ulong significand, int exponent)
	{
		// Doubles the significand until bit 52 is set, lowering exponent by one per step; the loop
		// ends only once that bit is set.
		if ((significand & 4503599627370496uL) == 0L)
		{
			do
			{
				checked
				{
					significand *= 2uL;
					exponent += -1;
				}
			}
			while ((significand & 4503599627370496uL) == 0L);
		}
		return exponent;
	}

	internal static int EstimatePower(int exponent)
	{
		// (exponent + 52) × log10(2) estimates the decimal magnitude. Subtracting 1e-10 stops
		// Math.Ceiling from rounding an exact integer upward, so any error is on the low side. For
		// 1.0 the exponent is -52, which gives ceil(-1e-10) = 0.
		return (int)Math.Ceiling(checked((exponent + 52) * 0.30102999566398114 - 1e-10));
	}

	internal unsafe static void InitialScaledStartValuesPositiveExponent(ulong significand, int exponent, int estimated_power, bool need_boundary_deltas, Bignum* numerator, Bignum* denominator, Bignum* delta_minus, Bignum* delta_plus)
	{
		BignumAssignUInt64(numerator, significand);
		BignumShiftLeft(numerator, exponent);
		// The numerator starts from the significand and exponent, and the denominator starts from
		// 10^estimated_power.
		BignumAssignPower(denominator, 10, estimated_power);
		if (need_boundary_deltas)
		{
			// With boundary deltas, the numerator and the denominator get the same BignumShiftLeft
			// step, so any common factor it adds cancels out in their ratio.
			BignumShiftLeft(denominator, 1);
			BignumShiftLeft(numerator, 1);
			BignumAssignUInt32(delta_plus, 1);
			BignumShiftLeft(delta_plus, exponent);
			BignumAssignUInt32(delta_minus, 1);
			BignumShiftLeft(delta_minus, exponent);
		}
	}

	internal unsafe static void InitialScaledStartValuesNegativeExponentPositivePower(ulong significand, int exponent, int estimated_power, bool need_boundary_deltas, Bignum* numerator, Bignum* denominator, Bignum* delta_minus, Bignum* delta_plus)
	{
		BignumAssignUInt64(numerator, significand);
		BignumAssignPower(denominator, 10, estimated_power);
		// A negative binary exponent is moved to the denominator as -exponent, which keeps the
		// numerator an integer.
		BignumShiftLeft(denominator, checked(-exponent));
		if (need_boundary_deltas)
		{
			BignumShiftLeft(denominator, 1);
			BignumShiftLeft(numerator, 1);
			BignumAssignUInt32(delta_plus, 1);
			BignumAssignUInt32(delta_minus, 1);
		}
	}

	internal unsafe static void InitialScaledStartValuesNegativeExponentNegativePower(ulong significand, int exponent, int estimated_power, bool need_boundary_deltas, Bignum* numerator, Bignum* denominator, Bignum* delta_minus, Bignum* delta_plus)
	{
		// A negative estimated power moves the power of ten to the numerator. The deltas copy it
		// through BignumAssignBignum before BignumMultiplyByUInt64 folds in the significand, so
		// this order of steps matters.
		BignumAssignPower(numerator, 10, -estimated_power);
		if (need_boundary_deltas)
		{
			BignumAssignBignum(delta_plus, numerator);
			BignumAssignBignum(delta_minus, numerator);
		}
		BignumMultiplyByUInt64(numerator, significand);
		BignumAssignUInt32(denominator, 1);
		BignumShiftLeft(denominator, checked(-exponent));
		if (need_boundary_deltas)
		{
			BignumShiftLeft(numerator, 1);
			BignumShiftLeft(denominator, 1);
		}
	}

	internal unsafe static void InitialScaledStartValues(ulong significand, int exponent, bool lower_boundary_is_closer, int estimated_power, bool need_boundary_deltas, Bignum* numerator, Bignum* denominator, Bignum* delta_minus, Bignum* delta_plus)
	{
		if (exponent >= 0)
		{
			InitialScaledStartValuesPositiveExponent(significand, exponent, estimated_power, need_boundary_deltas, numerator, denominator, delta_minus, delta_plus);
		}
		else if (estimated_power >= 0)
		{
			// Repeats the steps of InitialScaledStartValuesNegativeExponentPositivePower inline.
			BignumAssignUInt64(numerator, significand);
			BignumAssignPower(denominator, 10, estimated_power);
			BignumShiftLeft(denominator, checked(-exponent));
			if (need_boundary_deltas)
			{
				BignumShiftLeft(denominator, 1);
				BignumShiftLeft(numerator, 1);
				BignumAssignUInt32(delta_plus, 1);
				BignumAssignUInt32(delta_minus, 1);
			}
		}
		else
		{
			InitialScaledStartValuesNegativeExponentNegativePower(significand, exponent, estimated_power, need_boundary_deltas, numerator, denominator, delta_minus, delta_plus);
		}
		// For a power of two, delta_plus gets the extra BignumShiftLeft step that delta_minus does
		// not. This makes the two deltas differ, to match the uneven gaps on either side of the
		// value.
		if (need_boundary_deltas && lower_boundary_is_closer)
		{
			BignumShiftLeft(denominator, 1);
			BignumShiftLeft(numerator, 1);
			BignumShiftLeft(delta_plus, 1);
		}
	}

	internal unsafe static void FixupMultiply10(int estimated_power, bool is_even, int* decimal_point, Bignum* numerator, Bignum* denominator, Bignum* delta_minus, Bignum* delta_plus)
	{
		bool estimateTooLow;
		// Even significands use a non-strict test, so a numerator plus delta_plus that equals the
		// denominator still counts; odd significands need a strictly greater value.
		if (is_even)
		{
			estimateTooLow = BignumPlusCompare(numerator, delta_plus, denominator) >= 0;
		}
		else
		{
			estimateTooLow = (BignumPlusCompare(numerator, delta_plus, denominator) > 0);
		}
		// When the test passes, the estimate was one too low and the decimal point moves up. For
		// 1.0 with estimated_power 0, the ratio is 1, so decimal_point becomes 1.
		if (estimateTooLow)
		{
			*decimal_point = checked(estimated_power + 1);
			return;
		}
		*decimal_point = estimated_power;
		// Otherwise the estimate stands, and the numerator and both deltas are scaled by the same
		// BignumMultiplyByUInt32(..., 10u) step that BignumTimes10 wraps, so that digit generation
		// can continue.
		BignumMultiplyByUInt32(numerator, 10u);
		// When the deltas compare equal, delta_minus is scaled once and copied into delta_plus
		// with BignumAssignBignum, so the two stay equal after only one scaling.
		if (BignumCompare(delta_minus, delta_plus) == 0)
		{
			BignumMultiplyByUInt32(delta_minus, 10u);
			BignumAssignBignum(delta_plus, delta_minus);
			return;
		}
		BignumMultiplyByUInt32(delta_minus, 10u);
		BignumMultiplyByUInt32(delta_plus, 10u);
	}

	internal unsafe static byte* CharVectorAt(CharVector* a, int index)
	{
		return (byte*)(*(long*)a + index);
	}

	internal unsafe static bool DoubleIsSpecial(Double* a)
	{
		return (*(long*)a & 9218868437227405312L) == 9218868437227405312L;
	}

	internal unsafe static bool DoubleIsNan(Double* a)
	{
		ulong bits = (ulong)(*(long*)a);
		// NaN needs every exponent bit set and a non-zero fraction; DoubleIsSpecial checks only
		// the exponent bits, so it accepts both infinities and NaNs.
		return (bits & 4503599627370495uL) != 0L & (bits & 9218868437227405312uL) == 9218868437227405312uL;
	}

	internal unsafe static bool DoubleIsInfinite(Double* a)
	{
		// Clearing the sign bit first lets positive and negative infinity both match.
		return (ulong)(*(long*)a & long.MaxValue) == 9218868437227405312uL;
	}

	internal unsafe static int DoubleSign(Double* a)
	{
		int result = 1;
		if ((*(long*)a & long.MinValue) != 0L)
		{
			result = -result;
		}
		return result;
	}

	internal static BignumDtoaMode DtoaToBignumDtoaMode(DoubleToStringConverter.DtoaMode dtoa_mode)
	{
		// SHORTEST breaks out to the final return, and so does any mode not listed here.
		switch (dtoa_mode)
		{
			case DoubleToStringConverter.DtoaMode.SHORTEST:
			{
				break;
			}
			case DoubleToStringConverter.DtoaMode.FIXED:
			{
				return BignumDtoaMode.FIXED;
			}
			case DoubleToStringConverter.DtoaMode.PRECISION:
			{
				return BignumDtoaMode.PRECISION;
			}
			case DoubleToStringConverter.DtoaMode.SHORTEST_SINGLE:
			{
				return BignumDtoaMode.SHORTEST_SINGLE;
			}
		}
		return BignumDtoaMode.SHORTEST;
	}

	internal static int Larger(int a, int b)
	{
		int result;
		if (a >= b)
		{
			result = a;
		}
		else
		{
			result = b;
		}
		return result;
	}

	internal unsafe static void DiyFpSubtract(DiyFp* a, DiyFp* other)
	{
		*(long*)a = *(long*)a - *(long*)other;
	}

	internal unsafe static ulong DiyFpSignificand(DiyFp* a)
	{
		return (ulong)(*(long*)a);
	}

	internal unsafe static void DiyFpSetSignificand(DiyFp* a, ulong new_value)
	{
		*(long*)a = (long)new_value;
	}

	internal static decimal DecfToDecimal(bool b)
	{
		int num;
		if (b)
		{
			num = 1;
		}
		else
		{
			num = 0;
		}
		// false and true become the Dec128 values 0 and 1 before conversion.
		return new Dec128(num).ToDecimal(null);
	}

	internal static double DecfToDouble(unaligned_BID_UINT128 x)
	{
		return unaligned_decf_to_double(x);
	}

	internal static float DecfToSingle(unaligned_BID_UINT128 x)
	{
		return (float)unaligned_decf_to_double(x);
	}

	internal static long DecfToInt64(unaligned_BID_UINT128 x)
	{
		return unaligned_decf_to_int64(x);
	}

	internal static long DecfToInt64(bool b)
	{
		int result;
		if (b)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result;
	}

	internal static double DecfToDouble(bool b)
	{
		int i;
		if (b)
		{
			i = 1;
		}
		else
		{
			i = 0;
		}
		// The bool becomes 0 or 1, is converted to decimal float, and is then converted to double;
		// DecfToSingle narrows the same double to float.
		return unaligned_decf_to_double(unaligned_decf_from_int32(i));
	}

	internal static float DecfToSingle(bool b)
	{
		int i;
		if (b)
		{
			i = 1;
		}
		else
		{
			i = 0;
		}
		return (float)unaligned_decf_to_double(unaligned_decf_from_int32(i));
	}

	internal static unaligned_BID_UINT128 Int64ToDecf(long i)
	{
		return unaligned_decf_from_int64(i);
	}

	internal static object DecfToDec128(unaligned_BID_UINT128 d)
	{
		return new Dec128(d);
	}

	internal unsafe static int _SenseSearch(sDyalogInterfaces* sdyalog, AssemblyCache ac, LOCALP* lp, string[] namespaces, string sName)
	{
		try
		{
			List<string> list = new List<string>();
			// Each namespace is tried as a prefix. An empty namespace, or one the cache does not
			// hold, adds nothing to the prefix, so sName is searched on its own for that entry.
			// Matches from every namespace build up in one list.
			foreach (string ns in namespaces)
			{
				string prefix = "";
				if (!string.IsNullOrEmpty(ns) && ac.ContainsNamespace(ns))
				{
					prefix = prefix + ns + ".";
				}
				ac.SearchPartialMatch(prefix + sName, list);
			}
			*(long*)lp = ObjectListToPock<string>(sdyalog, list);
			return list.Count;
		}
		catch (Exception)
		{
		}
		return 0;
	}

	internal unsafe static int _SenseSearch(sDyalogInterfaces* sdyalog, tagGCHANDLE* ac, LOCALP* lp, char* quns, char* cp)
	{
		try
		{
			string searchNS = new string(cp);
			string[] arrayNSS = { "" };
			if (quns != null)
			{
				// quns holds namespaces separated by commas. When quns is null, searchNS is searched
				// on its own.
				char[] separators = new char[]
				{
					','
				};
				arrayNSS = new string(quns).Split(separators);
			}
			if (ac != null)
			{
				return _SenseSearch(sdyalog, (AssemblyCache)GetSavedObject(ac), lp, arrayNSS, searchNS);
			}
		}
		catch (Exception)
		{
		}
		return 0;
	}

	internal unsafe static int _GetMembers(sDyalogInterfaces* sdyalog, Type t, MemberTypes mTypes, LOCALP* lp, BindingFlags bFlags, string sPattern)
	{
		try
		{
			List<string> list = new List<string>();
			// The return is 0 on every path, including success, so callers get the names only
			// through lp.
			AssemblyMetaDataCache.GetMembers(t, mTypes, bFlags, sPattern, list);
			*(long*)lp = ObjectListToPock<string>(sdyalog, list);
		}
		catch (Exception)
		{
		}
		return 0;
	}

	internal unsafe static int _GetMembers(sDyalogInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp, int classes, int NonPublic, char* cp)
	{
		try
		{
			object savedObject = GetSavedObject(handle);
			Type savedType = GetSavedType(savedObject, type);
			BindingFlags bindingFlags = BindingFlags.Default;
			// When no type can be resolved, the method returns early and lp is left untouched.
			if (savedType == null)
			{
				return 0;
			}
			MemberTypes memberTypes = 0;
			bindingFlags = (BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
			// Bit 8 of classes selects methods, bit 4 selects fields and properties, bit 256
			// selects events, and the sign bit (int.MinValue) requests instance members even when
			// there is no saved object.
			if ((classes & 8) != 0)
			{
				memberTypes = MemberTypes.Method;
			}
			if ((classes & 4) != 0)
			{
				memberTypes |= (MemberTypes.Field | MemberTypes.Property);
			}
			if ((classes & 256) != 0)
			{
				memberTypes |= MemberTypes.Event;
			}
			if (NonPublic != 0)
			{
				// NonPublic replaces the flags rather than adding to them; Static, Public and
				// FlattenHierarchy are kept by repeating them.
				bindingFlags = (BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
			}
			if (savedObject != null || (classes & int.MinValue) != 0)
			{
				bindingFlags |= BindingFlags.Instance;
			}
			return _GetMembers(sdyalog, savedType, memberTypes, lp, bindingFlags, new string(cp));
		}
		catch (Exception)
		{
		}
		return 0;
	}

	internal unsafe static void DataMarkupSetHostSDyalog(sDyalogInterfaces* sdyalog)
	{
		MarkupBase.host_sdyalog = sdyalog;
	}

	internal unsafe static int DeleteFile(char* lpFileName)
	{
		return DeleteFileW(lpFileName);
	}

	internal unsafe static int CopyFile(char* lpExistingFileName, char* lpNewFileName, int bFailIfExists)
	{
		return CopyFileW(lpExistingFileName, lpNewFileName, bFailIfExists);
	}

	internal unsafe static void DeleteShadowCopies(string path, string name)
	{
		int i = 0;
		// Matches names that contain _ad_ and end with name in the given folder only. Each path is
		// copied to unmanaged memory for DeleteFileW and freed afterwards, and the delete result
		// is not checked.
		string[] files = Directory.GetFiles(path, "*_ad_*" + name);
		if (0 < files.Length)
		{
			do
			{
				char* ptr = StringToHGlobal(files[i]);
				DeleteFileW(ptr);
				FreeHGlobal(ptr);
				i++;
			}
			while (i < files.Length);
		}
	}

	internal static void FormatLastError(string fn, string args, ref string err)
	{
		err = fn + "(" + args + ") failed. GetLastError()=" + GetLastError().ToString();
	}

	internal static string Q(string msg)
	{
		string quote = "\"";
		return quote + msg + quote;
	}

	internal static string NormalizeDir(string dir)
	{
		// A null path stays null, an empty path becomes null, and any other path is reduced to its
		// parent directory.
		if (dir != null)
		{
			if (0 == dir.Length)
			{
				dir = null;
			}
			else
			{
				dir = Path.GetDirectoryName(dir);
			}
		}
		return dir;
	}

	internal static string AssemblyDir(Assembly ass)
	{
		string dir = new Uri(ass.CodeBase).LocalPath;
		if (dir != null)
		{
			if (0 == dir.Length)
			{
				dir = null;
			}
			else
			{
				dir = Path.GetDirectoryName(dir);
			}
		}
		return dir;
	}

	internal static string BridgeDir()
	{
		return AssemblyDir(Assembly.GetExecutingAssembly());
	}

	internal unsafe static void LoadWorkspace(sDyalogInterfaces* sdyalog, string d_path, string name)
	{
		// The whole file is read into memory and the stream is closed before the bytes go to
		// LoadDataWorkspace.
		FileStream fileStream = File.OpenRead(d_path);
		byte[] image = new byte[(int)fileStream.Length];
		fileStream.Read(image, 0, (int)fileStream.Length);
		fileStream.Close();
		LoadDataWorkspace(sdyalog, image, name);
	}

	internal unsafe static sDyalogInterfaces* LoadDataLibrary(string ws, string data)
	{
		string err = null;
		sDyalogInterfaces* result = null;
		// ws is the library that gets loaded, and it is also the file that LoadWorkspace reads.
		// The result is null when no library handle comes back.
		HINSTANCE__* ptr = LoadCachedLibrary(ISOLATION.ISOLATION_DYADIC_MAPPER, 0, null, ws, null, ref err);
		if (ptr != null)
		{
			result = (sDyalogInterfaces*)AllocAndInitSDyalogForDLL(ptr);
			LoadWorkspace(result, ws, data);
		}
		return result;
	}

	internal static void DefineItemProperty(TypeBuilder _TypeBuilder, Type btype, int col, string name, Type type)
	{
		// The property gets a getter that calls GetItem(col, name, Type) on this and a setter that
		// calls SetItem(col, name, object), with both methods looked up on btype, which may be
		// non-public or inherited.
		PropertyBuilder propertyBuilder = _TypeBuilder.DefineProperty(name, PropertyAttributes.None, type, null);
		MethodInfo getTypeFromHandle = typeof(Type).GetMethod("GetTypeFromHandle");
		MethodBuilder getter = _TypeBuilder.DefineMethod("get_" + name, MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.Public, type, null);
		ILGenerator getterIl = getter.GetILGenerator();
		Type[] getItemParams = new Type[3];
		getItemParams[0] = typeof(int);
		getItemParams[1] = typeof(string);
		getItemParams[2] = typeof(Type);
		MethodInfo getItem = btype.GetMethod("GetItem", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy, null, getItemParams, null);
		getterIl.Emit(OpCodes.Ldarg_0);
		getterIl.Emit(OpCodes.Ldc_I4, col);
		getterIl.Emit(OpCodes.Ldstr, name);
		// Ldtoken followed by GetTypeFromHandle pushes the Type object for type as the third
		// argument to GetItem.
		getterIl.Emit(OpCodes.Ldtoken, type);
		getterIl.Emit(OpCodes.Call, getTypeFromHandle);
		getterIl.Emit(OpCodes.Call, getItem);
		// GetItem returns an object, so value types are unboxed and copied out with Ldobj;
		// reference types are returned as they are.
		if (type.IsValueType)
		{
			getterIl.Emit(OpCodes.Unbox, type);
			getterIl.Emit(OpCodes.Ldobj, type);
		}
		getterIl.Emit(OpCodes.Ret);
		propertyBuilder.SetGetMethod(getter);
		Type[] setterParams = new Type[1];
		setterParams[0] = type;
		MethodBuilder setter = _TypeBuilder.DefineMethod("set_" + name, MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.Public, typeof(void), setterParams);
		ILGenerator setterIl = setter.GetILGenerator();
		Type[] setItemParams = new Type[3];
		setItemParams[0] = typeof(int);
		setItemParams[1] = typeof(string);
		setItemParams[2] = typeof(object);
		MethodInfo setItem = btype.GetMethod("SetItem", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy, null, setItemParams, null);
		setterIl.Emit(OpCodes.Ldarg_0);
		setterIl.Emit(OpCodes.Ldc_I4, col);
		setterIl.Emit(OpCodes.Ldstr, name);
		setterIl.Emit(OpCodes.Ldarg_1);
		// Value types are boxed to match the object parameter of SetItem.
		if (type.IsValueType)
		{
			setterIl.Emit(OpCodes.Box, type);
		}
		setterIl.Emit(OpCodes.Call, setItem);
		setterIl.Emit(OpCodes.Ret);
		propertyBuilder.SetSetMethod(setter);
	}

	internal static Type FindTypeWithProperties(Type[] types, string[] prop_names, Type[] prop_types)
	{
		// Returns the first type whose public instance properties, declared on that type itself,
		// match prop_names in number and in type, in any order. For names {A, B} with types {int,
		// string}, a type with B:string and A:int matches. The result is null when no type
		// matches.
		for (int i = 0; i < types.Length; i++)
		{
			Type type = types[i];
			PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
			if (properties.Length == prop_names.Length)
			{
				IList<string> list = prop_names;
				int matched = 0;
				while (matched < prop_names.Length)
				{
					int index = list.IndexOf(properties[matched].Name);
					if (-1 == index)
					{
						break;
					}
					Type propType = prop_types[index];
					if (!properties[matched].PropertyType.Equals(propType))
					{
						break;
					}
					matched++;
				}
				if (matched >= prop_names.Length)
				{
					return type;
				}
			}
		}
		return null;
	}
}
