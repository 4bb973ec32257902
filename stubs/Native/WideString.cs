/*
 * Replaces the Windows C runtime's UTF-16 string routines the bridge calls; wchar_t is 4 bytes on
 * Linux, so libc cannot serve them.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal unsafe static partial ulong wcscspn(char* p0, char* p1)
	{
		throw new NotImplementedException();
	}

	internal unsafe static partial int wcsncmp(char* p0, char* p1, ulong p2)
	{
		throw new NotImplementedException();
	}

	internal static partial ushort towupper(ushort p0)
	{
		throw new NotImplementedException();
	}

	internal unsafe static partial char* _ltow(int p0, char* p1, int p2)
	{
		throw new NotImplementedException();
	}

	internal unsafe static partial ulong wcsspn(char* p0, char* p1)
	{
		throw new NotImplementedException();
	}

	internal unsafe static partial char* wcsstr(char* p0, char* p1)
	{
		throw new NotImplementedException();
	}

	internal unsafe static partial double wcstod(char* p0, char** p1)
	{
		throw new NotImplementedException();
	}

	internal unsafe static partial char* _itow(int p0, char* p1, int p2)
	{
		throw new NotImplementedException();
	}

	internal static partial int iswalpha(ushort p0)
	{
		throw new NotImplementedException();
	}

	internal unsafe static partial char* wcstok(char* p0, char* p1, char** p2)
	{
		throw new NotImplementedException();
	}

	internal unsafe static partial char* wcspbrk(char* p0, char* p1)
	{
		throw new NotImplementedException();
	}

	internal unsafe static partial char* wcsncpy(char* p0, char* p1, ulong p2)
	{
		throw new NotImplementedException();
	}

	internal unsafe static partial uint wcstoul(char* p0, char** p1, int p2)
	{
		throw new NotImplementedException();
	}

	internal unsafe static partial int wcstol(char* p0, char** p1, int p2)
	{
		throw new NotImplementedException();
	}

	internal static partial ushort towlower(ushort p0)
	{
		throw new NotImplementedException();
	}

	internal unsafe static partial int wcsnicmp(char* p0, char* p1, ulong p2)
	{
		throw new NotImplementedException();
	}

	internal unsafe static partial char* wcsncat(char* p0, char* p1, ulong p2)
	{
		throw new NotImplementedException();
	}

	internal unsafe static partial char* wcsrchr(char* p0, char p1)
	{
		throw new NotImplementedException();
	}

	internal unsafe static partial char* wcschr(char* p0, char p1)
	{
		throw new NotImplementedException();
	}
}
