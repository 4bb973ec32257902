/*
 * The engine: the interpreter services that exported classes (through ToDyalog) and delegates
 * call, run on workspaces of the stand-in's own text form. A .NET program that uses an exported
 * assembly loads TelsalinHost.exe as its engine; Engine(IntPtr) fills its interface block.
 * A workspace file has one definition a line; '#' starts a comment:
 *   class Calc        starts a class
 *   fn Add plus       a function of the class and the primitive it runs
 *   field Size 3      a field of the class and its initial value (a literal, as in commands)
 * The primitives, also callable by name outside any class (as delegates made with `delegate`):
 *   plus    the sum of the arguments        times   their product
 *   double  twice the argument              cmplen  the sign of (length of 1st - length of 2nd)
 *   fail    a DOMAIN ERROR
 * No command here; each class's fields, and each instance's, live in the engine.
 */
using System;
using System.Collections.Generic;
using System.Text;

internal static unsafe partial class Host
{
    private class EngineClass
    {
        internal readonly Dictionary<string, string> Fns = new Dictionary<string, string>();
        internal readonly Dictionary<string, IntPtr> Fields = new Dictionary<string, IntPtr>();
    }

    /// <summary>The classes loaded; a class's index is its position plus 1.</summary>
    private static readonly List<EngineClass> classes = new List<EngineClass>();
    /// <summary>Class indices by "workspace/class"; "workspace/" marks a loaded workspace.</summary>
    private static readonly Dictionary<string, int> loaded = new Dictionary<string, int>();
    private static readonly Dictionary<int, Dictionary<string, IntPtr>> instances = new Dictionary<int, Dictionary<string, IntPtr>>();
    private static int lastInstance;

    internal static void Init_Engine()
    {
        Engine((IntPtr)sd);
    }

    /// <summary>Fills an interface block with the engine's services.</summary>
    internal static void Engine(IntPtr block)
    {
        var s = (sTelsalinInterfaces*)block;
        s->StatusOutput = (delegate*<void*, int, char*, int, void>)&StatusOutput;
        s->CallFunction = (delegate*<void*, int, int, char*, Pocket*, Pocket**, int>)&CallFunction;
        s->LoadWorkspace = (delegate*<void*, byte*, int, char*, char*, int>)&LoadWorkspace;
        s->CreateInstance = (delegate*<void*, int, tagGCHANDLE*, int, int>)&CreateInstance;
        s->AccessField = (delegate*<void*, int, int, char*, Pocket*, Pocket**, int>)&AccessField;
        s->DisposeInstance = (delegate*<void*, int, int, int>)&DisposeInstance;
        s->UnloadDomain = (delegate*<void*, char*, char*, int, void>)&UnloadDomain;
    }

    private static int LoadWorkspace(void* s, byte* ws, int len, char* wsName, char* cls)
    {
        string key = new string(wsName) + "/";
        lock (classes)
        {
            if (!loaded.ContainsKey(key))
            {
                loaded[key] = 0;
                EngineClass c = null;
                foreach (string line in new string((sbyte*)ws, 0, len, Encoding.UTF8).Split('\n'))
                {
                    string rest = line.Trim();
                    string w = Word(ref rest);
                    if (w == "class")
                    {
                        classes.Add(c = new EngineClass());
                        loaded[key + rest] = classes.Count;
                    }
                    else if (w == "fn")
                        c.Fns[Word(ref rest)] = rest;
                    else if (w == "field")
                        c.Fields[Word(ref rest)] = (IntPtr)Value(rest);
                }
            }
            return cls != null && loaded.TryGetValue(key + new string(cls), out int idx) ? idx : 0;
        }
    }

    private static int CreateInstance(void* s, int cls, tagGCHANDLE* weak, int flags)
    {
        lock (classes)
        {
            if (cls < 1 || cls > classes.Count)
                return 0;
            instances[++lastInstance] = new Dictionary<string, IntPtr>(classes[cls - 1].Fields);
            return lastInstance;
        }
    }

    private static int CallFunction(void* s, int cls, int idx, char* name, Pocket* arg, Pocket** result)
    {
        string fn = new string(name);
        if (cls != 0 && !(cls <= classes.Count && classes[cls - 1].Fns.TryGetValue(fn, out fn)))
            fn = null;
        try
        {
            *result = Primitive(fn, arg);
            return 0;
        }
        catch (Exception e)
        {
            *result = Chars(e.Message, false);
            return e is KeyNotFoundException ? 6 : 11;
        }
    }

    /// <summary>Argument i as a number: an item of a nested array or an element of a simple one.</summary>
    private static double Num(Pocket* arg, long i)
    {
        return arg->eltype == ELTYPES.APLPNTR ? ToDouble(((Pocket**)Pocket.Data(arg))[i], 0) : ToDouble(arg, i);
    }

    private static Pocket* Primitive(string fn, Pocket* arg)
    {
        double r = fn == "plus" ? 0 : 1;
        switch (fn)
        {
            case "plus":
            case "times":
                for (long i = 0; i < arg->count; i++)
                    r = fn == "plus" ? r + Num(arg, i) : r * Num(arg, i);
                return Number(r);
            case "double":
                return Number(2 * Num(arg, 0));
            case "cmplen":
                Pocket** items = (Pocket**)Pocket.Data(arg);
                return Number(Math.Sign(items[0]->count - items[1]->count));
            case "fail":
                throw new Exception("DOMAIN ERROR: fail");
        }
        throw new KeyNotFoundException("VALUE ERROR: no function " + fn);
    }

    private static int AccessField(void* s, int cls, int idx, char* name, Pocket* value, Pocket** result)
    {
        string n = new string(name);
        lock (classes)
        {
            Dictionary<string, IntPtr> fields = null;
            if (idx != 0)
                instances.TryGetValue(idx, out fields);
            else if (cls >= 1 && cls <= classes.Count)
                fields = classes[cls - 1].Fields;
            if (fields == null || !fields.ContainsKey(n))
            {
                *result = Chars("VALUE ERROR: no field " + n, false);
                return 6;
            }
            if (value != null)
                fields[n] = (IntPtr)value;
            else
                *result = (Pocket*)fields[n];
            return 0;
        }
    }

    private static int DisposeInstance(void* s, int cls, int idx)
    {
        lock (classes)
            return instances.Remove(idx) ? 0 : 6;
    }

    private static void UnloadDomain(void* s, char* domainName, char* asmName, int domainId)
    {
        Say("engine: " + new string(asmName) + " unloaded from domain " + new string(domainName));
    }
}
