/*
 * Commands for Windows Forms controls (run under xvfb-run -a).
 *   c = control ac System.Windows.Forms.Button [args]  an object made with the arguments, in a container;
 *                                                    says both window handles; the object made is
 *                                                    kept under the name inner (call inner Text 'OK')
 *   hwnd X                                           the window handle of X, 0 when X is no control
 *   show C [ms]                                      shows C on a form for ms milliseconds (default 1000)
 */
using System.Windows.Forms;

internal static unsafe partial class Host
{
    private static bool winformsStarted;

    internal static Pocket* Cmd_control(string rest)
    {
        if (!winformsStarted)
            Module1.WinForms_Init();
        winformsStarted = true;
        tagGCHANDLE* ac = Handle(Word(ref rest));
        string name = Word(ref rest);
        tagGCHANDLE* inner;
        tagGCHANDLE* outer;
        fixed (char* cp = name)
            outer = Module1._NetControlLoad(sd, ac, cp, Slot(rest == "" ? null : Value(rest)), &inner);
        if (outer != null)
        {
            Say("container hwnd " + Module1.WinFormsGetControlHandle(Module1.GetSavedObject(outer)));
            Say("inner " + (inner == null ? "null" : Show(Ref(inner))) + " hwnd " + Module1.WinFormsGetControlHandle(Module1.GetSavedObject(inner)));
            names["inner"] = (System.IntPtr)(inner == null ? Value("0 rho 0") : Ref(inner));
        }
        return Ref(outer);
    }

    internal static Pocket* Cmd_hwnd(string rest)
    {
        return Number(Module1.WinFormsGetControlHandle(Module1.GetSavedObject(Handle(rest))));
    }

    internal static Pocket* Cmd_show(string rest)
    {
        Control c = (Control)Module1.GetSavedObject(Handle(Word(ref rest)));
        var form = new Form { Text = "Telsalin", Width = 300, Height = 200 };
        c.Location = new System.Drawing.Point(20, 20);
        form.Controls.Add(c);
        form.Show();
        var end = System.DateTime.Now.AddMilliseconds(rest == "" ? 1000 : int.Parse(rest));
        while (System.DateTime.Now < end)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(20);
        }
        Say("shown on a form " + form.ClientSize.Width + "x" + form.ClientSize.Height + ", control visible " + c.Visible);
        return null;
    }
}
