/*
 * Replaces the Windows API routines the bridge calls: the process heap, the thread id, the loader,
 * files, the last error and message text.
 * A library is a managed assembly: its handle is a handle to the loaded Assembly.
 * The process heap is the runtime's native heap; HEAP_ZERO_MEMORY (8) zeroes the block.
 * The thread id is the operating system's id of the calling thread (gettid from the C library).
 * The file routines set a per-thread last-error value with Windows error codes (taken from the
 * runtime's exception, e.g. 2 file not found, 3 path not found, 5 access denied, 80 file exists);
 * FormatMessageW gives the system text of those codes.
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
		DestroyHandle((tagGCHANDLE*)p0);
		return 1;
	}

	[ThreadStatic]
	private static uint lastError;

	private static readonly System.Collections.Generic.Dictionary<uint, string> systemMessages = new System.Collections.Generic.Dictionary<uint, string> {
		{ 0, "The operation completed successfully." },
		{ 2, "The system cannot find the file specified." },
		{ 3, "The system cannot find the path specified." },
		{ 5, "Access is denied." },
		{ 32, "The process cannot access the file because it is being used by another process." },
		{ 80, "The file exists." },
		{ 87, "The parameter is incorrect." },
	};

	/// <summary>
	/// FORMAT_MESSAGE_FROM_SYSTEM (0x1000) only, its inserts left as they are; with
	/// FORMAT_MESSAGE_ALLOCATE_BUFFER (0x100) p4 receives a buffer that FreeHGlobal releases,
	/// otherwise p4 holds p5 characters. Returns the length without the terminator, or 0.
	/// </summary>
	internal unsafe static partial uint FormatMessageW(uint p0, void* p1, uint p2, uint p3, char* p4, uint p5, byte** p6)
	{
		if ((p0 & 0x1000) == 0 || !systemMessages.TryGetValue(p2, out string message))
		{
			lastError = (p0 & 0x1000) == 0 ? 87u : 317u;
			return 0;
		}
		string text = message + "\r\n";
		if ((p0 & 0x100) != 0)
		{
			char* buf = (char*)Marshal.AllocHGlobal(Math.Max(text.Length + 1, (int)p5) * 2);
			*(char**)p4 = buf;
			p4 = buf;
		}
		else if (text.Length >= p5)
		{
			lastError = 122;
			return 0;
		}
		fixed (char* cp = text)
			for (int n = 0; n <= text.Length; n++)
				p4[n] = cp[n];
		return (uint)text.Length;
	}

	/// <summary>
	/// Sets the last error from a runtime exception whose HRESULT wraps a Windows error code, or
	/// 87 (invalid parameter) for one that does not.
	/// </summary>
	private static int FileFailed(Exception e)
	{
		lastError = (uint)e.HResult >> 16 == 0x8007 ? (uint)e.HResult & 0xFFFF : 87u;
		return 0;
	}

	[DllImport("libc", EntryPoint = "gettid")]
	private static extern int gettid();

	internal static partial uint GetCurrentThreadId()
	{
		return (uint)gettid();
	}

	internal unsafe static partial int CopyFileW(char* p0, char* p1, int p2)
	{
		try
		{
			System.IO.File.Copy(new string(p0), new string(p1), p2 == 0);
			return 1;
		}
		catch (Exception e)
		{
			return FileFailed(e);
		}
	}

	internal unsafe static partial HINSTANCE__* LoadLibraryW(char* p0)
	{
		try
		{
			return (HINSTANCE__*)SaveObject(System.Reflection.Assembly.LoadFrom(new string(p0)));
		}
		catch (Exception)
		{
			return null;
		}
	}

	/// <summary>
	/// The runtime's delete succeeds on a missing file, so that case is found first.
	/// </summary>
	internal unsafe static partial int DeleteFileW(char* p0)
	{
		string path = new string(p0);
		try
		{
			if (!System.IO.File.Exists(path) && !System.IO.Directory.Exists(path))
				throw System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)))
					? new System.IO.FileNotFoundException() : (Exception)new System.IO.DirectoryNotFoundException();
			System.IO.File.Delete(path);
			return 1;
		}
		catch (Exception e)
		{
			return FileFailed(e);
		}
	}

	internal static partial uint GetLastError()
	{
		return lastError;
	}
}
