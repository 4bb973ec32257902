/*
 * Pieces of the bridge for Windows Forms hosting, install support, application domains and
 * metadata.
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
    internal static unsafe void CreateDumpObjectsPocket(void* vdyalog, void* lp, int flags) { throw new NotImplementedException(); }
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
