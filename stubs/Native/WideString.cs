/*
 * Replaces the Windows C runtime's UTF-16 string routines the bridge calls; wchar_t is 4 bytes on
 * Linux, so libc cannot serve them. They keep that runtime's semantics in its default "C" locale:
 * towlower, towupper and wcsnicmp fold only A-Z, iswalpha classifies by Unicode, long is 32 bits,
 * the number parsers skip white space and clamp out-of-range values, and a parse that reads no
 * digits returns 0 with the end pointer at the start of the string.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal unsafe static partial ulong wcscspn(char* p0, char* p1)
	{
		ulong n = 0;
		while (p0[n] != 0 && wcschr(p1, p0[n]) == null)
			n++;
		return n;
	}

	internal unsafe static partial int wcsncmp(char* p0, char* p1, ulong p2)
	{
		for (ulong i = 0; i < p2; i++)
			if (p0[i] != p1[i] || p0[i] == 0)
				return p0[i] - p1[i];
		return 0;
	}

	internal static partial ushort towupper(ushort p0)
	{
		return (ushort)(p0 >= 'a' && p0 <= 'z' ? p0 - 32 : p0);
	}

	internal unsafe static partial char* _ltow(int p0, char* p1, int p2)
	{
		return _itow(p0, p1, p2);
	}

	internal unsafe static partial ulong wcsspn(char* p0, char* p1)
	{
		ulong n = 0;
		while (p0[n] != 0 && wcschr(p1, p0[n]) != null)
			n++;
		return n;
	}

	internal unsafe static partial char* wcsstr(char* p0, char* p1)
	{
		for (; ; p0++)
		{
			ulong i = 0;
			while (p1[i] != 0 && p0[i] == p1[i])
				i++;
			if (p1[i] == 0)
				return p0;
			if (*p0 == 0)
				return null;
		}
	}

	/// <summary>
	/// Decimal and "inf", "infinity", "nan" forms; overflow gives an infinity, underflow zero.
	/// </summary>
	internal unsafe static partial double wcstod(char* p0, char** p1)
	{
		char* s = p0;
		while (char.IsWhiteSpace(*s))
			s++;
		char* start = s;
		if (*s == '+' || *s == '-')
			s++;
		char* end = null;
		string[] words = { "infinity", "inf", "nan" };
		foreach (string w in words)
			fixed (char* wp = w)
				if (end == null && wcsnicmp(s, wp, (ulong)w.Length) == 0)
					end = s + w.Length;
		int digits = 0;
		if (end == null)
		{
			for (; *s >= '0' && *s <= '9'; s++) digits++;
			if (*s == '.')
				for (s++; *s >= '0' && *s <= '9'; s++) digits++;
			if (digits > 0 && (*s == 'e' || *s == 'E'))
			{
				char* e = s + 1;
				if (*e == '+' || *e == '-')
					e++;
				if (*e >= '0' && *e <= '9')
					for (s = e; *s >= '0' && *s <= '9'; s++) ;
			}
			end = digits > 0 ? s : null;
		}
		if (p1 != null)
			*p1 = end == null ? p0 : end;
		if (end == null)
			return 0;
		string text = new string(start, 0, (int)(end - start)).ToLowerInvariant();
		bool neg = *start == '-';
		if (text.EndsWith("nan"))
			return double.NaN;
		if (text.EndsWith("inf") || text.EndsWith("infinity"))
			return neg ? double.NegativeInfinity : double.PositiveInfinity;
		try
		{
			return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
		}
		catch (OverflowException)
		{
			return neg ? double.NegativeInfinity : double.PositiveInfinity;
		}
	}

	/// <summary>
	/// Radix 10 writes a sign; other radices write the bits as unsigned, so -1 in radix 16 gives
	/// "ffffffff". Digits above 9 are lowercase.
	/// </summary>
	internal unsafe static partial char* _itow(int p0, char* p1, int p2)
	{
		char* cp = p1;
		ulong v = (uint)p0;
		if (p2 == 10 && p0 < 0)
		{
			*cp++ = '-';
			v = (ulong)(-(long)p0);
		}
		char* first = cp;
		do
		{
			int d = (int)(v % (ulong)p2);
			*cp++ = (char)(d < 10 ? '0' + d : 'a' + d - 10);
			v /= (ulong)p2;
		}
		while (v != 0);
		*cp-- = '\0';
		for (; first < cp; first++, cp--)
		{
			char c = *first;
			*first = *cp;
			*cp = c;
		}
		return p1;
	}

	internal static partial int iswalpha(ushort p0)
	{
		return char.IsLetter((char)p0) ? 1 : 0;
	}

	/// <summary>
	/// The context form: p2 holds where the next call resumes.
	/// </summary>
	internal unsafe static partial char* wcstok(char* p0, char* p1, char** p2)
	{
		char* s = p0 != null ? p0 : *p2;
		s += wcsspn(s, p1);
		if (*s == 0)
		{
			*p2 = s;
			return null;
		}
		char* token = s;
		s += wcscspn(s, p1);
		if (*s != 0)
			*s++ = '\0';
		*p2 = s;
		return token;
	}

	internal unsafe static partial char* wcspbrk(char* p0, char* p1)
	{
		p0 += wcscspn(p0, p1);
		return *p0 != 0 ? p0 : null;
	}

	internal unsafe static partial char* wcsncpy(char* p0, char* p1, ulong p2)
	{
		ulong i = 0;
		for (; i < p2 && p1[i] != 0; i++)
			p0[i] = p1[i];
		for (; i < p2; i++)
			p0[i] = '\0';
		return p0;
	}

	internal unsafe static partial uint wcstoul(char* p0, char** p1, int p2)
	{
		bool neg;
		ulong v = ParseInteger(p0, p1, p2, uint.MaxValue, out neg);
		return v > uint.MaxValue ? uint.MaxValue : neg ? (uint)-(long)v : (uint)v;
	}

	internal unsafe static partial int wcstol(char* p0, char** p1, int p2)
	{
		bool neg;
		ulong v = ParseInteger(p0, p1, p2, int.MaxValue + 1uL, out neg);
		if (neg)
			return v > int.MaxValue + 1uL ? int.MinValue : (int)-(long)v;
		return v > int.MaxValue ? int.MaxValue : (int)v;
	}

	/// <summary>
	/// The magnitude of the number at p0, stopping its growth just above limit; base 0 takes 16
	/// after "0x", 8 after a leading 0 and 10 otherwise, and base 16 accepts the "0x" prefix.
	/// </summary>
	private unsafe static ulong ParseInteger(char* p0, char** p1, int p2, ulong limit, out bool neg)
	{
		char* s = p0;
		while (char.IsWhiteSpace(*s))
			s++;
		neg = *s == '-';
		if (*s == '+' || *s == '-')
			s++;
		if ((p2 == 0 || p2 == 16) && *s == '0' && (s[1] == 'x' || s[1] == 'X'))
		{
			s += 2;
			p2 = 16;
		}
		else if (p2 == 0)
			p2 = *s == '0' ? 8 : 10;
		ulong v = 0;
		char* first = s;
		for (; ; s++)
		{
			int d = CharUnicodeInfo.GetUnicodeCategory(*s) == UnicodeCategory.DecimalDigitNumber ? (int)char.GetNumericValue(*s)
				: *s >= 'a' && *s <= 'z' ? *s - 'a' + 10 : *s >= 'A' && *s <= 'Z' ? *s - 'A' + 10 : 99;
			if (d >= p2 || p2 < 2 || p2 > 36)
				break;
			v = v > limit ? v : v * (ulong)p2 + (ulong)d;
		}
		if (p1 != null)
			*p1 = s == first ? p0 : s;
		return v;
	}

	internal static partial ushort towlower(ushort p0)
	{
		return (ushort)(p0 >= 'A' && p0 <= 'Z' ? p0 + 32 : p0);
	}

	internal unsafe static partial int wcsnicmp(char* p0, char* p1, ulong p2)
	{
		for (ulong i = 0; i < p2; i++)
		{
			int a = towlower(p0[i]), b = towlower(p1[i]);
			if (a != b || a == 0)
				return a - b;
		}
		return 0;
	}

	internal unsafe static partial char* wcsncat(char* p0, char* p1, ulong p2)
	{
		char* cp = p0;
		while (*cp != 0)
			cp++;
		for (ulong i = 0; i < p2 && p1[i] != 0; i++)
			*cp++ = p1[i];
		*cp = '\0';
		return p0;
	}

	internal unsafe static partial char* wcsrchr(char* p0, char p1)
	{
		char* found = null;
		do
			if (*p0 == p1)
				found = p0;
		while (*p0++ != 0);
		return found;
	}

	internal unsafe static partial char* wcschr(char* p0, char p1)
	{
		for (; *p0 != p1; p0++)
			if (*p0 == 0)
				return null;
		return p0;
	}
}
