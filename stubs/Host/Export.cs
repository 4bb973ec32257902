/*
 * Commands for exporting a workspace as a .NET assembly (the workspace file format is in Engine.cs).
 *   vers = 2 2 rho 'AssemblyVersion' '1.2.3.4' 'AssemblyTitle' 'Calc'  version rows: attribute name, value
 *   ws = newws out/Calc.dll 1 0 vers -a -b     a workspace: assembly file, isolation, debug, version rows (or null), command line
 *   ns = newclass ws ac Calc                   a class; ac (a cache from `load`, or null) resolves type names
 *   fn ws ns Add System.Int32(System.Int32 a, System.Int32 b); static System.Double(System.Double a)
 *                                              a function and its overloads: result type, arguments; `static` before one makes it shared
 *   field ws ns Total System.Int32 5           a field and its initial value; `field ws ns Size property System.Int32`: a property
 *                                              whose value the engine keeps; `static` before the type: a shared field
 *   event ws ns Changed System.EventHandler    an event
 *   save ws calc.tws                           finishes the classes and saves the assembly, with the workspace file in it
 */
using System;
using System.IO;

internal static unsafe partial class Host
{
    internal static Pocket* Cmd_newws(string rest)
    {
        string file = Word(ref rest);
        WORKSPACEINFO info = default;
        info.isolation = int.Parse(Word(ref rest));
        info.debug = int.Parse(Word(ref rest));
        string vers = Word(ref rest);
        info.versions = vers == "null" ? null : Slot(Value(vers));
        info.save = 1;
        fixed (char* f = file, n = Path.GetFileNameWithoutExtension(file), c = rest)
        {
            info.file = f;
            info.assemblyName = n;
            info.commandLine = c;
            return Ref(Module1._NewWorkspace(sd, &info, 0));
        }
    }

    internal static Pocket* Cmd_newclass(string rest)
    {
        tagGCHANDLE* ws = Handle(Word(ref rest));
        tagGCHANDLE* ac = Handle(Word(ref rest));
        fixed (char* n = rest)
            return Ref(Module1._NewNamespace(ws, ac, n, null, 0));
    }

    internal static Pocket* Cmd_fn(string rest)
    {
        tagGCHANDLE* ws = Handle(Word(ref rest));
        tagGCHANDLE* ns = Handle(Word(ref rest));
        string name = Word(ref rest);
        string[] sigs = rest.Split(';');
        var overloads = new IntPtr[sigs.Length];
        for (int i = 0; i < sigs.Length; i++)
        {
            string s = sigs[i].Trim();
            int flags = s.StartsWith("static ") ? 1 : 0;
            s = s.Substring(flags * 7);
            int lp = s.IndexOf('(');
            string[] args = s.Substring(lp + 1, s.LastIndexOf(')') - lp - 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var types = new IntPtr[args.Length];
            var names = new IntPtr[args.Length];
            for (int j = 0; j < args.Length; j++)
            {
                string[] tn = args[j].Trim().Split(' ');
                types[j] = (IntPtr)Chars(tn[0], false);
                names[j] = (IntPtr)Chars(tn[1], false);
            }
            overloads[i] = (IntPtr)Nested((IntPtr)Chars(s.Substring(0, lp).Trim(), false), (IntPtr)Nested(types), (IntPtr)Nested(names), (IntPtr)Number(flags));
        }
        fixed (char* n = name)
            return Number(Module1._EmitFunction(ws, ns, n, Slot(Nested(overloads))));
    }

    internal static Pocket* Cmd_field(string rest)
    {
        tagGCHANDLE* ws = Handle(Word(ref rest));
        tagGCHANDLE* ns = Handle(Word(ref rest));
        string name = Word(ref rest);
        string type = Word(ref rest);
        NETFIELDINFO f = default;
        if (type == "property" || type == "static")
        {
            f.flags = type == "property" ? 2 : 1;
            type = Word(ref rest);
        }
        f.value = rest.Length == 0 ? null : Value(rest);
        fixed (char* n = name, t = type)
        {
            f.name = n;
            f.type = t;
            return Number(Module1._EmitField(ws, ns, &f));
        }
    }

    internal static Pocket* Cmd_event(string rest)
    {
        tagGCHANDLE* ws = Handle(Word(ref rest));
        tagGCHANDLE* ns = Handle(Word(ref rest));
        string name = Word(ref rest);
        return Number(Module1._EmitEvent(ws, ns, Slot(Nested((IntPtr)Chars(name, false), (IntPtr)Chars(rest, false)))));
    }

    internal static Pocket* Cmd_save(string rest)
    {
        tagGCHANDLE* ws = Handle(Word(ref rest));
        fixed (char* f = rest)
            return Number(Module1._SaveAssembly(ws, f));
    }
}
