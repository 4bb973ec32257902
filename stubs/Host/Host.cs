/*
 * The interpreter stand-in: a console program that keeps interpreter arrays (pockets) under
 * names, fills the interface block with its services, and reads commands from standard input,
 * one per line. Each command makes the calls that the interpreter would make into the bridge
 * for one command and prints the result array. It does no bridge work itself.
 *
 * A line is `[name =] command arguments`, or `[name =] value`. Values are written as literals:
 * numbers (1 2.5 -3), 'text' (one character is a scalar), (nested) items, `2 3 rho 1 2 3 4 5 6`,
 * or the name of an earlier result. Each command is a static method Cmd_<command>(string) of Host, in the file of
 * its group; each Init_<part>() runs once at the start.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

internal static unsafe partial class Host
{
    /// <summary>The interface block that the stand-in hands to the bridge.</summary>
    internal static sTelsalinInterfaces* sd;

    /// <summary>Results kept under names.</summary>
    internal static readonly Dictionary<string, IntPtr> names = new Dictionary<string, IntPtr>();

    /// <summary>Lines the services printed, for tests to read.</summary>
    internal static readonly StringBuilder output = new StringBuilder();

    internal static void Main(string[] args)
    {
        Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            Console.WriteLine("> " + line);
            try
            {
                Run(line);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
            }
        }
    }

    /// <summary>Fills the interface block once.</summary>
    internal static void Start()
    {
        if (sd != null)
            return;
        sd = (sTelsalinInterfaces*)Marshal.AllocHGlobal(sizeof(sTelsalinInterfaces));
        *sd = default(sTelsalinInterfaces);
        sd->StatusOutput = (delegate*<void*, int, char*, int, void>)&StatusOutput;
        foreach (MethodInfo m in typeof(Host).GetMethods(BindingFlags.Static | BindingFlags.NonPublic))
            if (m.Name.StartsWith("Init_"))
                m.Invoke(null, null);
    }

    /// <summary>Runs one command line and returns its result (null when it has none).</summary>
    internal static Pocket* Run(string line)
    {
        string target = null;
        int eq = line.IndexOf('=');
        int sp = line.IndexOf(' ');
        if (eq > 0 && (sp < 0 || eq <= sp + 1) && line.Substring(0, eq).Trim().IndexOf(' ') < 0)
        {
            target = line.Substring(0, eq).Trim();
            line = line.Substring(eq + 1).Trim();
        }
        sp = line.IndexOf(' ');
        string cmd = sp < 0 ? line : line.Substring(0, sp);
        string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
        MethodInfo m = typeof(Host).GetMethod("Cmd_" + cmd, BindingFlags.Static | BindingFlags.NonPublic);
        Pocket* r;
        if (m == null)
            r = Value(line);
        else try
        {
            r = (Pocket*)Pointer.Unbox(m.Invoke(null, new object[] { rest }));
        }
        catch (TargetInvocationException e)
        {
            throw e.InnerException;
        }
        if (r != null)
        {
            if (target != null)
                names[target] = (IntPtr)r;
            Print(r);
        }
        else
            Say("(no result)");
        return r;
    }

    /// <summary>The status-output service: prints the bridge's line.</summary>
    internal static void StatusOutput(void* s, int line, char* text, int source)
    {
        Say("status " + source + ": " + new string(text));
    }

    /// <summary>Prints a line of the stand-in and keeps it for tests.</summary>
    internal static void Say(string text)
    {
        Console.WriteLine(text);
        lock (output)
            output.AppendLine(text);
    }

    /// <summary>A value given as a literal, the name of a result, or 'value' (shows the value of an earlier result).</summary>
    internal static Pocket* Value(string text)
    {
        int pos = 0;
        Pocket* p = ParseStrand(text, ref pos);
        if (pos < text.Length)
            throw new FormatException("unexpected " + text.Substring(pos));
        return p;
    }

    private static Pocket* ParseStrand(string s, ref int pos)
    {
        var items = new List<IntPtr>();
        var scalars = new List<bool>();
        while (true)
        {
            while (pos < s.Length && s[pos] == ' ')
                pos++;
            if (pos >= s.Length || s[pos] == ')')
                break;
            if (s.Substring(pos).StartsWith("rho "))
            {
                pos += 4;
                Pocket* shape = Collect(items, scalars);
                Pocket* values = ParseStrand(s, ref pos);
                return Reshape(shape, values);
            }
            Pocket* item;
            bool scalar = true;
            char c = s[pos];
            if (c == '(')
            {
                pos++;
                item = ParseStrand(s, ref pos);
                if (pos >= s.Length || s[pos] != ')')
                    throw new FormatException("missing )");
                pos++;
                scalar = item->rank == 0;
            }
            else if (c == '\'')
            {
                var sb = new StringBuilder();
                pos++;
                while (true)
                {
                    if (pos >= s.Length)
                        throw new FormatException("missing '");
                    if (s[pos] == '\'' && pos + 1 < s.Length && s[pos + 1] == '\'')
                    {
                        sb.Append('\'');
                        pos += 2;
                        continue;
                    }
                    if (s[pos] == '\'')
                        break;
                    sb.Append(s[pos++]);
                }
                pos++;
                item = Chars(sb.ToString(), sb.Length == 1);
                scalar = sb.Length == 1;
            }
            else
            {
                int start = pos;
                while (pos < s.Length && s[pos] != ' ' && s[pos] != ')' && s[pos] != '(')
                    pos++;
                string word = s.Substring(start, pos - start);
                if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                    item = Number(d);
                else if (names.TryGetValue(word, out IntPtr named))
                {
                    item = (Pocket*)named;
                    scalar = item->rank == 0;
                }
                else
                    throw new FormatException("no value named " + word);
            }
            items.Add((IntPtr)item);
            scalars.Add(scalar);
        }
        return Collect(items, scalars);
    }

    /// <summary>One item stays as it is; scalars of one kind make a simple vector; others a nested one.</summary>
    private static Pocket* Collect(List<IntPtr> items, List<bool> scalars)
    {
        if (items.Count == 0)
            return Pocket.Make(ELTYPES.APLBOOL, 0);
        if (items.Count == 1)
            return (Pocket*)items[0];
        bool allNumbers = true, allChars = true;
        for (int i = 0; i < items.Count; i++)
        {
            Pocket* p = (Pocket*)items[i];
            if (!scalars[i] || p->rank != 0)
                allNumbers = allChars = false;
            else
            {
                if (!IsNumber(p->eltype)) allNumbers = false;
                if (p->eltype != ELTYPES.APLWCHAR16) allChars = false;
            }
        }
        if (allNumbers)
        {
            var ds = new double[items.Count];
            for (int i = 0; i < ds.Length; i++)
                ds[i] = ToDouble((Pocket*)items[i], 0);
            return Numbers(ds);
        }
        if (allChars)
        {
            var sb = new StringBuilder();
            foreach (IntPtr p in items)
                sb.Append(*(char*)Pocket.Data((Pocket*)p));
            return Chars(sb.ToString(), false);
        }
        return Nested(items.ToArray());
    }

    /// <summary>A nested vector of the arrays.</summary>
    internal static Pocket* Nested(params IntPtr[] items)
    {
        Pocket* p = Pocket.Make(ELTYPES.APLPNTR, items.Length);
        for (int i = 0; i < items.Length; i++)
            ((Pocket**)Pocket.Data(p))[i] = (Pocket*)items[i];
        return p;
    }

    private static Pocket* Reshape(Pocket* shape, Pocket* values)
    {
        var sh = new long[shape->rank == 0 ? 1 : shape->count];
        for (int i = 0; i < sh.Length; i++)
            sh[i] = (long)ToDouble(shape, i);
        Pocket* r = Pocket.Make(values->eltype, sh);
        int size = Pocket.ElementSize(values->eltype);
        for (long i = 0; i < r->count && values->count > 0; i++)
            Buffer.MemoryCopy(Pocket.Data(values) + (i % values->count) * size, Pocket.Data(r) + i * size, size, size);
        return r;
    }

    internal static bool IsNumber(ELTYPES t)
    {
        return t == ELTYPES.APLBOOL || t == ELTYPES.APLSINT || t == ELTYPES.APLINTG || t == ELTYPES.APLLONG || t == ELTYPES.APLDOUB;
    }

    /// <summary>A character array of the text: a scalar or a vector.</summary>
    internal static Pocket* Chars(string text, bool scalar)
    {
        Pocket* p = scalar ? Pocket.Make(ELTYPES.APLWCHAR16) : Pocket.Make(ELTYPES.APLWCHAR16, text.Length);
        for (int i = 0; i < text.Length; i++)
            ((char*)Pocket.Data(p))[i] = text[i];
        return p;
    }

    /// <summary>The text of a character array.</summary>
    internal static string Text(Pocket* p)
    {
        return new string((char*)Pocket.Data(p), 0, (int)p->count);
    }

    /// <summary>A numeric scalar in the smallest type that holds it.</summary>
    internal static Pocket* Number(double d)
    {
        Pocket* p = Numbers(new[] { d });
        p->rank = 0;
        return p;
    }

    /// <summary>A numeric vector in the smallest type that holds all of its elements.</summary>
    internal static Pocket* Numbers(double[] ds)
    {
        return Pocket.Numbers(ds, ds.Length);
    }

    /// <summary>Element i of a numeric array as a double.</summary>
    internal static double ToDouble(Pocket* p, long i)
    {
        byte* data = Pocket.Data(p);
        switch (p->eltype)
        {
            case ELTYPES.APLBOOL: return data[i];
            case ELTYPES.APLSINT: return ((sbyte*)data)[i];
            case ELTYPES.APLINTG: return ((short*)data)[i];
            case ELTYPES.APLLONG: return ((int*)data)[i];
            case ELTYPES.APLDOUB: return ((double*)data)[i];
            default: throw new FormatException("not a number");
        }
    }

    /// <summary>A scalar that refers to a .NET object through a handle (null gives no result).</summary>
    internal static Pocket* Ref(tagGCHANDLE* h)
    {
        if (h == null)
            return null;
        Pocket* p = Pocket.Make(ELTYPES.APLREF);
        *(tagGCHANDLE**)Pocket.Data(p) = h;
        return p;
    }

    /// <summary>The handle inside a reference scalar, given as a literal or a name; null for anything else.</summary>
    internal static tagGCHANDLE* Handle(string text)
    {
        if (text == "null")
            return null;
        Pocket* p = Value(text);
        return p->eltype == ELTYPES.APLREF ? *(tagGCHANDLE**)Pocket.Data(p) : null;
    }

    /// <summary>Splits the first word off a command's arguments.</summary>
    internal static string Word(ref string rest)
    {
        rest = rest.Trim();
        int sp = rest.IndexOf(' ');
        string w = sp < 0 ? rest : rest.Substring(0, sp);
        rest = sp < 0 ? "" : rest.Substring(sp + 1).Trim();
        return w;
    }

    /// <summary>The array in the slot when the entry point's result code is 0; otherwise says `error N` and gives none.</summary>
    internal static Pocket* Code(int rc, LOCALP* lp)
    {
        if (rc != 0)
            Say("error " + rc);
        return rc != 0 ? null : lp->p;
    }

    /// <summary>A slot (LOCALP) holding the array; the bridge may replace the array in it.</summary>
    internal static LOCALP* Slot(Pocket* p)
    {
        LOCALP* lp = (LOCALP*)Marshal.AllocHGlobal(sizeof(LOCALP));
        lp->p = p;
        return lp;
    }

    /// <summary>Prints an array: its type, shape and elements.</summary>
    internal static void Print(Pocket* p)
    {
        Say(Show(p));
    }

    internal static string Show(Pocket* p)
    {
        if (p == null)
            return "null";
        var sb = new StringBuilder();
        sb.Append(p->eltype.ToString().Substring(3)).Append(" [");
        sb.Append(string.Join(" ", Pocket.Shape(p))).Append("]");
        byte* data = Pocket.Data(p);
        if (p->eltype == ELTYPES.APLWCHAR16 || p->eltype == ELTYPES.APLFN)
            return sb.Append(" '").Append(Text(p)).Append("'").ToString();
        for (long i = 0; i < p->count; i++)
        {
            sb.Append(' ');
            switch (p->eltype)
            {
                case ELTYPES.APLPNTR: sb.Append('(').Append(Show(((Pocket**)data)[i])).Append(')'); break;
                case ELTYPES.APLREF:
                    object o = Module1.GetSavedObject(((tagGCHANDLE**)data)[i]);
                    sb.Append("#").Append(o == null ? "null" : o.GetType().FullName + ":" + o);
                    break;
                case ELTYPES.APLWCHAR8: sb.Append((char)data[i]); break;
                case ELTYPES.APLWCHAR32: sb.Append(char.ConvertFromUtf32(((int*)data)[i])); break;
                case ELTYPES.APLDECF: sb.Append(new Dec128(((unaligned_BID_UINT128*)data)[i]).ToDecimal(null).ToString(CultureInfo.InvariantCulture)); break;
                default: sb.Append(ToDouble(p, i).ToString("R", CultureInfo.InvariantCulture)); break;
            }
        }
        return sb.ToString();
    }
}
