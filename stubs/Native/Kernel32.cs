/*
 * Replaces the Windows API routines the bridge calls: the process heap, the thread id, the loader,
 * files, the last error and message text.
 * The process heap is the runtime's native heap; HEAP_ZERO_MEMORY (8) zeroes the block.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal unsafe static partial void* GetProcessHeap()
	{
		return (void*)1;
	}

	internal unsafe static partial void* HeapAlloc(void* p0, uint p1, ulong p2)
	{
		void* p = (void*)Marshal.AllocHGlobal((IntPtr)(long)p2);
		if ((p1 & 8) != 0)
			for (ulong i = 0; i < p2; i++)
				((byte*)p)[i] = 0;
		return p;
	}

	internal unsafe static partial int HeapFree(void* p0, uint p1, void* p2)
	{
		Marshal.FreeHGlobal((IntPtr)p2);
		return 1;
	}

	internal unsafe static partial int FreeLibrary(HINSTANCE__* p0)
	{
		throw new NotImplementedException();
	}

	internal unsafe static partial uint FormatMessageW(uint p0, void* p1, uint p2, uint p3, char* p4, uint p5, byte** p6)
	{
		throw new NotImplementedException();
	}

	internal static partial uint GetCurrentThreadId()
	{
		return (uint)System.Threading.Thread.CurrentThread.ManagedThreadId;
	}

	internal unsafe static partial int CopyFileW(char* p0, char* p1, int p2)
	{
		throw new NotImplementedException();
	}

	internal unsafe static partial HINSTANCE__* LoadLibraryW(char* p0)
	{
		throw new NotImplementedException();
	}

	internal unsafe static partial int DeleteFileW(char* p0)
	{
		throw new NotImplementedException();
	}

	internal static partial uint GetLastError()
	{
		throw new NotImplementedException();
	}
}
