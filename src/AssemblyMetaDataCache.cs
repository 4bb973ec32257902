/*
 * Indexes one assembly's public types by full name, and every prefix of their namespaces, then
 * turns a partly typed dotted name into completion candidates. A partial search first walks the
 * dotted atoms, resolving namespaces, types and members in turn, so that the last atom is
 * completed against the type of the atom before it. If that fails, it looks for the longest
 * exported-type prefix and lists that type's members. If that also fails, it offers the next
 * segment of any namespace or type name that begins with the text. Results go into a caller-owned
 * list that is deduplicated on insert and sorted at the end, so several caches can fill one list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

using TelsalinNet;
using TelsalinNet.DotNetSense;

public class AssemblyMetaDataCache
{
    /// <summary>
    /// Per-atom state built while walking a dotted pattern, kept in an array so each step can
    /// consult the previous atom's result.
    /// </summary>
    private class SearchPatternContext
    {
        public String atom;
        /// <summary>
        /// Holds the pattern's atoms joined up to this one, until _TypeMembers replaces it with the
        /// owning type's full name plus the atom.
        /// </summary>
        public String fullName;
        public MatchTypes match;
        /// <summary>
        /// Holds the recognised type or member; null while the atom is not found.
        /// </summary>
        public MemberInfo mi;
    }
    private Assembly assembly;
    private Dictionary<String, String> exportedTypes;
    /// <summary>
    /// Holds every namespace prefix seen, with each key mapped to itself as a set, like
    /// exportedTypes.
    /// </summary>
    private Dictionary<String, String> namespaces;

    /// <summary>
    /// For System.Collections.Generic this adds System, System.Collections and
    /// System.Collections.Generic; prefixes already present are skipped.
    /// </summary>
    private void _AddNamespace(string fullNamespace)
    {
        string[]   parts;
        string     nsCurrent;
        string     nsPart;

        parts     = fullNamespace.Split(new char[] { '.' });
        nsCurrent = String.Empty;
        for (int i = 0; i < parts.Length; i++)
        {
            nsPart = parts[i];
            if (nsCurrent != String.Empty)
                nsCurrent += ".";
            nsCurrent += nsPart;

            if (!this.namespaces.ContainsKey(nsCurrent))
                this.namespaces.Add(nsCurrent, nsCurrent);
        }
        GC.KeepAlive(this);
        return;
    }

    /// <summary>
    /// Dynamic assemblies are skipped because GetExportedTypes is not supported on them; any
    /// exception ends the scan quietly and keeps whatever was added before it.
    /// </summary>
    private void _InitialiseCacheData(Assembly ass)
    {
        if (!ass.IsDynamic)
        {
            try
            {
                Type[] exportedTypes = ass.GetExportedTypes();

                int numTypes       = exportedTypes.Length;
                for (int i = 0; i < numTypes; i++)
                {
                    Type type = exportedTypes[i];
                    string sType = type.FullName;
                    // Generic parameters have no FullName and global types have no namespace, so
                    // both are left out.
                    if (null != sType && null != type.Namespace)
                    {
                        // Generic and nested types are dropped, so their namespace is recorded
                        // only through some other type.
                        if (!_SuppressName(sType))
                        {
                            if (!this.exportedTypes.ContainsKey(sType))
                                this.exportedTypes.Add(sType, sType);
                            _AddNamespace(type.Namespace);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        GC.KeepAlive(this);
        return;
    }

    private void _SearchExactMatch(String searchPattern, List<String> result)
    {
    }
    /// <summary>
    /// A backtick marks generic arity, a plus joins nested type names, a leading dot marks
    /// constructors, and op_, get_ and set_ mark operator and accessor methods; names starting with
    /// $ are hidden too.
    /// </summary>
    private static Boolean _SuppressName(String name)
    {
        return (name.Contains("`") || name.Contains("+") ||
                name.StartsWith(".") || name.StartsWith("$") ||
                name.StartsWith("op_") || name.StartsWith("get_") || name.StartsWith("set_"));
    }
    /// <summary>
    /// Type.FilterName treats the trailing asterisk as a case-sensitive prefix wildcard, so pattern
    /// Wr matches Write and WriteLine, and an empty pattern matches every member.
    /// </summary>
    private static void _FindAll(Type T, String searchPattern, Boolean exactMatches, MemberTypes mTypes, BindingFlags bFlags, List<String> result)
    {
        MemberInfo mi;
        MemberInfo[] exportedMembers = T.FindMembers(
            mTypes,
            bFlags,
            Type.FilterName,
            searchPattern + "*"
        );
        String sMemberName;
        int numMembers = exportedMembers.Length;
        for (int i = 0; i < numMembers; i++)
        {
            mi = exportedMembers[i];
            sMemberName = mi.Name;
            // Without exactMatches, a name equal to the pattern is dropped, so Write yields
            // WriteLine but not Write itself.
            if ((!exactMatches && (searchPattern == sMemberName)))
                continue;
            if (MemberTypes.Method == mi.MemberType && ((MethodBase)mi).IsSpecialName)
                continue;
            if (_SuppressName(sMemberName))
                continue;
            // This linear check also removes overloads and names already added by another cache
            // sharing the list.
            if (!result.Contains(sMemberName))
                result.Add(sMemberName);
        }
    }
    private static void _ContextSearchType(Type T, String searchPattern, MemberTypes mTypes, BindingFlags bFlags, Boolean partial, List<String> result)
    {
        _FindAll(T, searchPattern, false, mTypes, bFlags, result);
    }
    /// <summary>
    /// Trims trailing dotted segments until what is left is a cached exported type, then lists that
    /// type's static and instance members matching the rest. For System.Console.Wr with
    /// System.Console cached, cur ends as System.Console and subCur as Wr. CLASS is set even with
    /// nothing after the type name, which stops the caller's dictionary fallback.
    /// </summary>
    private void _ContextSearchTypes(String searchPattern, Boolean partial, ref MatchTypes match, List<String> result)
    {
        String cur = searchPattern;
        String subCur;
        while (!this.exportedTypes.ContainsKey(cur))
        {
            int idx = cur.LastIndexOf('.');
            if (-1 == idx)
            {
                GC.KeepAlive(this);
                return;
            }
            cur = cur.Remove(idx);
        }
        match |= MatchTypes.CLASS;
        subCur = searchPattern.Replace(cur, "");
        if (subCur != "")
        {
            if (0 == subCur.IndexOf('.'))
                subCur = subCur.Substring(1);
            _FindAll(this.assembly.GetType(cur), subCur, false, MemberTypes.All, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy, result);
        }
        GC.KeepAlive(this);
    }

    /// <summary>
    /// After a field, method or property only instance members are shown, and after a class or
    /// nested type only static ones; any other match value keeps just Public and FlattenHierarchy.
    /// </summary>
    private static BindingFlags _BindingFlagsFromSearchPatternContext(SearchPatternContext spc)
    {
        BindingFlags     bFlags = BindingFlags.Public | BindingFlags.FlattenHierarchy;

        switch (spc.match)
        {
            case MatchTypes.METHOD:
            case MatchTypes.FIELD:
            case MatchTypes.PROPERTY:
                bFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
                break;
            case MatchTypes.CLASS:
            case MatchTypes.NESTED_TYPE:
                bFlags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
                break;
        }
        return bFlags;
    }
    /// <summary>
    /// Gives the type whose members follow the atom; null for other match values such as
    /// namespaces, which stops chaining there.
    /// </summary>
    private static Type _TypeFromSearchPatternContext(SearchPatternContext spc)
    {
        switch (spc.match)
        {
            case MatchTypes.FIELD:
                return ((FieldInfo) spc.mi).FieldType;
            case MatchTypes.METHOD:
                return ((MethodInfo) spc.mi).ReturnType;
            case MatchTypes.PROPERTY:
                return ((PropertyInfo) spc.mi).PropertyType;
            case MatchTypes.CLASS:
            case MatchTypes.NESTED_TYPE:
                return (Type) spc.mi;
        }
        return null;
    }
    /// <summary>
    /// Searches for a member named exactly spc.atom, with no wildcard, and records the first field,
    /// method, property or nested type found. fullName changes even on a miss. Other kinds,
    /// such as events or constructors, leave match UNKNOWN, so the loop goes on.
    /// </summary>
    private static void _TypeMembers(Type type, ref SearchPatternContext spc)
    {
        MemberInfo     mi;
        MemberInfo[]   exportedMembers;
        String         sName;

        spc.fullName = type.FullName + "." + spc.atom;
        sName = spc.atom;
        exportedMembers = type.FindMembers(
            MemberTypes.All,
            BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.FlattenHierarchy,
            Type.FilterName,
            sName
        );

        int numMembers = exportedMembers.Length;
        for (int i = 0; i < numMembers; i++)
        {
            mi = exportedMembers[i];
            switch (mi.MemberType)
            {
                case MemberTypes.Field:
                    spc.mi = mi;
                    spc.match = MatchTypes.FIELD;
                    break; 
                case MemberTypes.Method:
                    spc.mi = mi;
                    spc.match = MatchTypes.METHOD;
                    break;
                case MemberTypes.Property:
                    spc.mi = mi;
                    spc.match = MatchTypes.PROPERTY;
                    break;
                case MemberTypes.TypeInfo:
                    goto case MemberTypes.NestedType;
                case MemberTypes.NestedType:
                    spc.mi = mi;
                    spc.match = MatchTypes.NESTED_TYPE;
                    break;
            }
            if (MatchTypes.UNKNOWN != spc.match)
               break;
        }
    }
    /// <summary>
    /// Resolves a dotted chain relative to T: each atom is looked up as a member of T, then of the
    /// previous class, then of the previous atom's resulting type. msra is the last recognised atom
    /// before the final one. For T = String and Length.To, Length is an Int32 property and msra is
    /// 0, which equals ctLen - 2. So Int32's instance members starting with To, such as ToString,
    /// are added and match becomes PROPERTY.
    /// </summary>
    private static void _FindSmallestRecognisedAtom(Type T, String searchPattern, ref MatchTypes match, MemberTypes mTypes, BindingFlags bFlags, List<String> result)
    {
        SearchPatternContext[] context;
        SearchPatternContext   prevContext = null;
        SearchPatternContext   curContext = null;
        int                    msra = -1;
        string[] atoms;

        atoms = searchPattern.Split(new char[] { '.' });
        int nAtoms = atoms.Length;
        context = new SearchPatternContext[nAtoms];

        for (int i = 0; i < nAtoms; i++)
        {
            curContext = new SearchPatternContext();
            curContext.atom = atoms[i];
            curContext.fullName = String.Join(".", atoms, 0, i + 1);
            curContext.match = MatchTypes.UNKNOWN;

            if (String.Empty != curContext.atom)
            {
                _TypeMembers(T, ref curContext);
                if ((MatchTypes.UNKNOWN == curContext.match) && i > 0)
                {
                    prevContext = context[i - 1];
                    if (null != prevContext)
                    {
                        if (MatchTypes.CLASS == prevContext.match)
                            _TypeMembers(Type.GetType(prevContext.fullName), ref curContext);
                        if (((MatchTypes.UNKNOWN == curContext.match) && (null != context[(i - 1)].mi)))
                            _TypeMembers(_TypeFromSearchPatternContext(context[(i - 1)]), ref curContext);
                    }
                }
            }
            context[i] = curContext;
            if (MatchTypes.UNKNOWN != curContext.match)
                msra = (i < (context.Length - 1)) ? i : msra;
        }
        if (msra > -1)
        {
            int ctLen = context.Length;
            // Completion happens only when the last recognised atom directly precedes the final
            // atom; otherwise result and match stay untouched.
            if ((msra >= (ctLen - 2)) && (msra < ctLen))
            {
                Type ftype = _TypeFromSearchPatternContext(context[msra]);
                if (null != ftype)
                {
                    match = context[msra].match;
                    if (BindingFlags.Default == bFlags)
                        bFlags = _BindingFlagsFromSearchPatternContext(context[msra]);
                    _FindAll(ftype, context[context.Length - 1].atom, false, mTypes, bFlags, result);
                }
            }
        }
    }
    private static void _FindSmallestRecognisedAtom(Type T, String searchPattern, ref MatchTypes match, List<String> result)
    {
        _FindSmallestRecognisedAtom(T, searchPattern, ref match, MemberTypes.All, BindingFlags.Default, result);
    }
    /// <summary>
    /// Same walk without a starting type: atoms are tried as cached namespaces and then exported
    /// types, a type overriding a namespace of the same name. Members of the previous atom are
    /// tried only if neither matches. For System.Console.Wr, System is a namespace, System.Console
    /// a class, msra is 1, and Console's static members starting with Wr are added.
    /// </summary>
    private void _FindSmallestRecognisedAtom(String searchPattern, ref MatchTypes match, MemberTypes mTypes, BindingFlags bFlags, List<String> result)
    {
        SearchPatternContext   prevContext = null;
        SearchPatternContext[] context;
        SearchPatternContext   curContext = null;
        int                    msra = -1;
        String[] atoms;

        atoms = searchPattern.Split(new char[] { '.' });
        int nAtoms = atoms.Length;
        context = new SearchPatternContext[nAtoms];

        for (int i = 0; i < nAtoms; i++)
        {
            curContext = new SearchPatternContext();
            curContext.atom = atoms[i];
            curContext.fullName = String.Join(".", atoms, 0, i + 1);
            curContext.match = MatchTypes.UNKNOWN;

            if (String.Empty != curContext.atom)
            {
                if (this.ContainsNamespace(curContext.fullName))
                    curContext.match = MatchTypes.NAMESPACE | MatchTypes.PARTIAL;
                if (this.exportedTypes.ContainsKey(curContext.fullName))
                {
                    curContext.match = MatchTypes.CLASS;
                    curContext.mi = this.assembly.GetType(curContext.fullName);
                }
                if ((MatchTypes.UNKNOWN == curContext.match) && i > 0)
                {
                    prevContext = context[i-1];
                    if (null != prevContext)
                    {
                        if (MatchTypes.CLASS == prevContext.match)
                            _TypeMembers(this.assembly.GetType(prevContext.fullName), ref curContext);
                        if (((MatchTypes.UNKNOWN == curContext.match) && (null != context[(i - 1)].mi)))
                            _TypeMembers(_TypeFromSearchPatternContext(context[(i - 1)]), ref curContext);
                    }
                }
            }
            context[i] = curContext;
            if (MatchTypes.UNKNOWN != curContext.match)
               msra = (i < (context.Length - 1)) ? i : msra;
        }
        // Unlike the static overload, msra must be above 0. For System.Co, msra is 0, so match
        // stays UNKNOWN and the dictionary search later supplies Collections, Console and the
        // like.
        if (msra > 0)
        {
            int ctLen = context.Length;
            if ((msra >= (ctLen-2)) && (msra < ctLen))
            {
                Type ftype = _TypeFromSearchPatternContext(context[msra]);
                if (null != ftype)
                {
                    match = context[msra].match;
                    if (BindingFlags.Default == bFlags)
                        bFlags = _BindingFlagsFromSearchPatternContext(context[msra]);
                    _FindAll(ftype, context[context.Length - 1].atom, false, mTypes, bFlags, result);
                }
            }
        }
        GC.KeepAlive(this);
       return;
    }
    private void _FindSmallestRecognisedAtom(String searchPattern, ref MatchTypes match, List<String> result)
    {
        this._FindSmallestRecognisedAtom(searchPattern, ref match, MemberTypes.All, BindingFlags.Default, result);
    }

    /// <summary>
    /// For each key strictly longer than the pattern that starts with it, keeps the text after the
    /// pattern's last dot up to the key's next dot. For System.Co and System.Collections.Generic
    /// the candidate is Collections; for Sys and System.IO it is System.
    /// </summary>
    private void _SearchPartialMatchDictionaryKeys<T1>(String searchPattern, Dictionary<String, T1> dictToSearch, List<String> result)
    {
        foreach (string curKey in dictToSearch.Keys)
        {
            if ((searchPattern.Length < curKey.Length) && curKey.StartsWith(searchPattern))
            {
                string cursor = curKey;
                int idx = searchPattern.LastIndexOf('.');
                if (idx > -1)
                    cursor = cursor.Substring(idx + 1);
                idx = cursor.IndexOf('.');
                if (idx > -1)
                    cursor = cursor.Remove(idx);
                if (!String.IsNullOrEmpty(cursor) && !result.Contains(cursor))
                    result.Add(cursor);
            }
        }
        GC.KeepAlive(this);
    }

    /// <summary>
    /// Each search runs only while match is still UNKNOWN. The final Sort orders the whole shared
    /// list, including entries from other caches.
    /// </summary>
    private void _SearchPartialMatch(String searchPattern, List<String> result)
    {
        MatchTypes match = MatchTypes.UNKNOWN;
        this._FindSmallestRecognisedAtom(searchPattern, ref match, MemberTypes.All, BindingFlags.Default, result);
        if (MatchTypes.UNKNOWN == match)
        {
            _ContextSearchTypes(searchPattern, true, ref match, result);
            if (MatchTypes.UNKNOWN == match)
            {
                this._SearchPartialMatchDictionaryKeys( searchPattern, this.namespaces, result );
                this._SearchPartialMatchDictionaryKeys( searchPattern, this.exportedTypes, result );
            }
        }
        result.Sort();
        GC.KeepAlive(this);
        return;
    }

    /// <summary>
    /// The chained walk uses all member kinds and derived flags; the caller's mTypes and bFlags
    /// apply only to the plain prefix search when no atom is recognised.
    /// </summary>
    private static void _GetMembers(Type type, MemberTypes mTypes, BindingFlags bFlags, String sPattern, List<String> result)
    {
        MatchTypes match = MatchTypes.UNKNOWN;
        _FindSmallestRecognisedAtom(type, sPattern, ref match, MemberTypes.All, BindingFlags.Default, result);
        if (MatchTypes.UNKNOWN == match)
            _FindAll(type, sPattern, false, mTypes, bFlags, result);
        result.Sort();
    }

    public AssemblyMetaDataCache(Assembly assembly)
    {
        this.exportedTypes = new Dictionary<string, string>();
        this.namespaces = new Dictionary<string, string>();
        this.assembly = assembly;

        this._InitialiseCacheData(assembly);
    }
    /// <summary>
    /// True for any exact, case-sensitive dotted prefix registered by _AddNamespace.
    /// </summary>
    public Boolean ContainsNamespace(String nsName)
    {
        Dictionary<String, String> ctDict = this.namespaces;
        Boolean                    retVal = null != ctDict ? ctDict.ContainsKey(nsName) : false;
        GC.KeepAlive(this);
        return retVal;
    }
    public static void FindAll(Type T, String searchPattern, Boolean exactMatches, MemberTypes mTypes, BindingFlags bFlags, List<String> result)
    {
        _FindAll(T, searchPattern, exactMatches, mTypes, bFlags, result);
    }
    public void SearchExactMatch(String searchPattern, List<String> result)
    {
        this._SearchExactMatch(searchPattern, result);
    }
    public void SearchPartialMatch(String searchPattern, List<String> result)
    {
        this._SearchPartialMatch(searchPattern, result);
    }

    public static void GetMembers(Type type, MemberTypes mTypes, BindingFlags bFlags, String sPattern, List<String> sRetn)
    {
        MatchTypes match = MatchTypes.UNKNOWN;
        _FindSmallestRecognisedAtom(type, sPattern, ref match, MemberTypes.All, BindingFlags.Default, sRetn);
        if (MatchTypes.UNKNOWN == match)
            _FindAll(type, sPattern, false, mTypes, bFlags, sRetn);
        sRetn.Sort();
    }
}
