/*
 * Smaller pieces of the bridge: wide-string copies into callers' buffers, the list of live
 * objects, the container that hosts a Windows Forms control, and the markup host's interface.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

internal partial class Module1
{
    /// <summary>
    /// Copies s into buf, which holds len characters, cutting it to len - 1 characters so that the
    /// terminator fits; returns the number of characters copied.
    /// </summary>
    internal static unsafe int _wcsistrtowcs(string s, char* buf, int len)
    {
        if (len <= 0)
            return 0;
        int n = Math.Min(s.Length, len - 1);
        for (int i = 0; i < n; i++)
            buf[i] = s[i];
        buf[n] = '\0';
        return n;
    }

    internal static unsafe void gstrcpy(char* dst, char* src)
    {
        while ((*dst++ = *src++) != 0) ;
    }

    /// <summary>
    /// Writes into the slot lp a vector of references to the objects behind the live handles, in
    /// the order the handles were made; handles whose object is gone are left out. The handles
    /// themselves go into the vector, so listing makes no new ones. No flags are known; 0 is passed.
    /// </summary>
    internal static unsafe void CreateDumpObjectsPocket(void* vdyalog, void* lp, int flags)
    {
        var live = new System.Collections.Generic.List<IntPtr>();
        lock (LiveHandles)
            foreach (IntPtr h in LiveHandles)
                if (GetSavedObject((tagGCHANDLE*)h) != null)
                    live.Add(h);
        Pocket* p = Pocket.Make(ELTYPES.APLREF, live.Count);
        for (int i = 0; i < live.Count; i++)
            ((tagGCHANDLE**)Pocket.Data(p))[i] = (tagGCHANDLE*)live[i];
        ((LOCALP*)lp)->p = p;
    }
}

/// <summary>
/// What the interpreter places on its forms for a .NET control: a container holding the control
/// (which fills it and sets its first size), or nothing when the object made is not a control.
/// </summary>
public class TelsalinControlContainer : UserControl
{
    public TelsalinControlContainer(Control c)
    {
        if (c == null)
            return;
        Size = c.Size;
        c.Dock = DockStyle.Fill;
        Controls.Add(c);
    }
}

namespace Telsalin.Markup
{
    public class MarkupBase
    {
        internal static unsafe sDyalogInterfaces* host_sdyalog;
    }
}
