/*
 * The weak handles an exported class's delegates and instances hold, released together.
 */
using System;
using System.Collections.Generic;

public interface INamespaceDisposer
{
    void DisposeOfNamespace();
}

public class DyalogWeakReferences
{
    private readonly List<IntPtr> handles = new List<IntPtr>();

    internal unsafe void Add(tagGCHANDLE* h)
    {
        lock (handles)
            handles.Add((IntPtr)h);
    }

    /// <summary>Releases the handles (the interface block is not needed for that).</summary>
    internal unsafe void Destroy(sDyalogInterfaces* sdyalog)
    {
        lock (handles)
        {
            foreach (IntPtr h in handles)
                Module1.DestroyHandle((tagGCHANDLE*)h);
            handles.Clear();
        }
    }
}
