/*
 * Keeps one AssemblyMetaDataCache per loaded assembly and forwards completion queries to all of
 * them, gathering results into one caller-supplied list. Caches are built either at construction
 * or lazily: a deferred entry holds null until the first query calls InitMetaDataCache, which
 * builds every cache at once. Type lookups skip the caches and ask each assembly directly, falling
 * back to a generic-name match. Dynamic assemblies can be dropped and an AssemblyBuilder
 * registered without a cache.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

using Telsalin;
using TelsalinNet;


public class AssemblyCache
{
    /// <summary>
    /// While false, every value in assemblyDict is null.
    /// </summary>
    protected Boolean                                              metaDataCacheInitialised;
    protected Dictionary<Assembly, AssemblyMetaDataCache> assemblyDict;

    /// <summary>
    /// Builds into a new dictionary and swaps it in, because Dictionary forbids changing values
    /// while its keys are enumerated. Later calls do nothing, so entries added afterwards stay null
    /// and are skipped.
    /// </summary>
    protected void InitMetaDataCache()
    {
        if (!this.metaDataCacheInitialised)
        {
            Dictionary<Assembly, AssemblyMetaDataCache> ctDict  = new Dictionary<Assembly, AssemblyMetaDataCache>();
            foreach (Assembly ass in this.assemblyDict.Keys)
            {
                ctDict.Add(ass, Globals.CreateMetaDataCache(ass));
            }
            this.metaDataCacheInitialised = true;
            this.assemblyDict = ctDict;
        }
        return;
    }
    /// <summary>
    /// A false supressMetaDataCaching builds caches now and starts the flag true; true defers
    /// building to the first query. Null and repeated assemblies are skipped.
    /// </summary>
    public AssemblyCache(Assembly[] assemblies, Boolean supressMetaDataCaching)
    {
        this.metaDataCacheInitialised = !supressMetaDataCaching;
        this.assemblyDict  = new Dictionary<Assembly, AssemblyMetaDataCache>();

        int noOfAssemblies = assemblies.Length;
        for (int assIdx = 0; assIdx < noOfAssemblies; assIdx++)
        {
            Assembly ass = assemblies[assIdx];
            if (null == ass)
               continue;
            if (this.assemblyDict.ContainsKey(ass))
               continue;
            if (supressMetaDataCaching)
               this.assemblyDict.Add(ass, null);
            else
               this.assemblyDict.Add(ass, Globals.CreateMetaDataCache(ass));
        }
        GC.KeepAlive(this);
        return;
    }
    /// <summary>
    /// Always defers cache building, like passing true to the other constructor.
    /// </summary>
    public AssemblyCache(Assembly[] assemblies)
    {
        this.metaDataCacheInitialised = false;
        this.assemblyDict = new Dictionary<Assembly, AssemblyMetaDataCache>();

        int noOfAssemblies = assemblies.Length;
        for (int assIdx = 0; assIdx < noOfAssemblies; assIdx++)
        {
            Assembly ass = assemblies[assIdx];
            if (null == ass)
               continue;
            if (this.assemblyDict.ContainsKey(ass))
               continue;
            this.assemblyDict.Add(ass, null);
        }
        GC.KeepAlive(this);
        return;
    }
    /// <summary>
    /// A namespace prefix such as System counts when any cache has a type below it.
    /// </summary>
    public Boolean ContainsNamespace(String nsName)
    {
        this.InitMetaDataCache();
        foreach (AssemblyMetaDataCache curCache in this.assemblyDict.Values)
        {
            if (null == curCache)
                continue;
            if (true == curCache.ContainsNamespace(nsName))
            {
                GC.KeepAlive(this);
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Reads each assembly's exported types directly rather than the caches, and returns the first
    /// type Module1.HasGenericName accepts, in dictionary order, or null. Dynamic assemblies, which
    /// cannot list exported types, are skipped.
    /// </summary>
    public Type GetGenericType(String typeName)
    {
        String fullGenericName = typeName + "`";
        foreach (Assembly curAssembly in this.assemblyDict.Keys)
        {
            if (curAssembly.IsDynamic)
                continue;
            Type[] exportedTypes = curAssembly.GetExportedTypes();
            int    noOfTypes     = exportedTypes.Length;
            for (int j = 0; j < noOfTypes; j++)
            {
                Type type;
                type = exportedTypes[j];
                if (Module1.HasGenericName(type, fullGenericName))
                {
                    GC.KeepAlive(this);
                    return type;
                }
            }
        }
        return null;
    }
    public Type GetType(String typeName)
    {
        foreach (Assembly curAssembly in this.assemblyDict.Keys)
        {
            Type type = curAssembly.GetType(typeName);
            if (null != type)
            {
                GC.KeepAlive(this);
                return type;
            }
        }
        return GetGenericType(typeName);
    }
    public void SearchExactMatch(String searchPattern, List<String> result)
    {
        this.InitMetaDataCache();
        foreach (AssemblyMetaDataCache curCache in this.assemblyDict.Values)
        {
            if (null == curCache)
                continue;
            curCache.SearchExactMatch(searchPattern, result);
        }
        GC.KeepAlive(this);
        return;
    }
    /// <summary>
    /// Each cache sorts the whole shared list, so it is sorted once the last cache has run.
    /// </summary>
    public void SearchPartialMatch(String searchPattern, List<String> result)
    {
        this.InitMetaDataCache();
        foreach (AssemblyMetaDataCache curCache in this.assemblyDict.Values)
        {
            if (null == curCache)
                continue;
            curCache.SearchPartialMatch(searchPattern, result);
        }
        GC.KeepAlive(this);
        return;
    }
    /// <summary>
    /// The lookup only checks that t's assembly is registered; the static search then works on t
    /// itself.
    /// </summary>
    public void GetMembers(Type t, MemberTypes mTypes, BindingFlags bFlags, String sPattern, List<String> sRetn)
    {
        AssemblyMetaDataCache curCache = null;
        this.InitMetaDataCache();
        if ( this.assemblyDict.TryGetValue(t.Assembly, out curCache) )
            AssemblyMetaDataCache.GetMembers(t, mTypes, bFlags, sPattern, sRetn);
        GC.KeepAlive(this);
        return;
    }
    /// <summary>
    /// Collects the assemblies for which Module1.AssemblyCodeBase returns null before removing
    /// them, since keys cannot be removed while enumerating.
    /// </summary>
    public void FilterDynamicAssemblies(AssemblyBuilder assemblyBuilder, UInt32 keep_dynamic)
    {
        if (0 == keep_dynamic)
        {
            List<Assembly> dynAss = new List<Assembly>();
            foreach (Assembly ass in this.assemblyDict.Keys)
            {
                if (null == Module1.AssemblyCodeBase(ass))
                   dynAss.Add(ass);
            }
            foreach (Assembly ass in dynAss)
               this.assemblyDict.Remove(ass);
        }
        if (null != assemblyBuilder)
           this.assemblyDict[assemblyBuilder] = null;
        GC.KeepAlive(this);
        return;
    }
}
