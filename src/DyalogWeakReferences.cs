/*
 * The weak handles an exported class's delegates and instances hold, released together.
 */
using System;

public interface INamespaceDisposer
{
    void DisposeOfNamespace();
}

public class DyalogWeakReferences
{
    internal unsafe void Destroy(sDyalogInterfaces* sdyalog)
    {
        throw new NotImplementedException();
    }
}
