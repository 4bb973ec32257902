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
    internal static unsafe int _wcsistrtowcs(string s, char* buf, int len) { throw new NotImplementedException(); }
    internal static unsafe void gstrcpy(char* dst, char* src) { throw new NotImplementedException(); }
    internal static unsafe void CreateDumpObjectsPocket(void* vdyalog, void* lp, int flags) { throw new NotImplementedException(); }
}

public class TelsalinControlContainer : UserControl
{
    public TelsalinControlContainer(Control c) { throw new NotImplementedException(); }
}

namespace Telsalin.Markup
{
    public class MarkupBase
    {
        internal static unsafe sDyalogInterfaces* host_sdyalog;
    }
}
