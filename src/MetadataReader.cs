/*
 * Hands the member information of an assembly's public types to the interpreter, one entry at a
 * time, through the ReceiveMetadata service of the interface block.
 */
using System;
using System.Reflection;

internal unsafe class MetadataReader
{
    private readonly sDyalogInterfaces* sdyalog;

    internal MetadataReader(sDyalogInterfaces* sdyalog)
    {
        this.sdyalog = sdyalog;
    }

    /// <summary>
    /// Sends each public type of the assembly (kind TypeInfo, or NestedType for a nested one; its
    /// last name; its namespace; its base type's full name), then each public member that it
    /// declares (kind; name; the type's full name; the member's signature, such as
    /// "Int32 IndexOf(Char)"). Property and event accessors go with their property or event, an
    /// enum's value field is left out.
    /// Returns the number of types read; a dynamic assembly has no exported types to read and
    /// gives 0.
    /// </summary>
    internal int ReadAssembly(Assembly a)
    {
        int n = 0;
        if (a.IsDynamic)
            return 0;
        foreach (Type t in a.GetExportedTypes())
        {
            Send(t.IsNested ? MemberTypes.NestedType : MemberTypes.TypeInfo, Module1.LastName(t.FullName), t.Namespace, t.BaseType?.FullName);
            foreach (MemberInfo m in t.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly))
            {
                bool special = m is MethodInfo mi ? mi.IsSpecialName && !mi.Name.StartsWith("op_") : m is FieldInfo fi && fi.IsSpecialName;
                if (!special && !(m is Type))
                    Send(m.MemberType, m.Name, t.FullName, m.ToString());
            }
            n++;
        }
        return n;
    }

    private void Send(MemberTypes kind, string name, string owner, string signature)
    {
        if (sdyalog == null || sdyalog->ReceiveMetadata == null)
            return;
        fixed (char* np = name)
        fixed (char* op = owner ?? "")
        fixed (char* sp = signature ?? "")
            ((delegate*<void*, int, char*, char*, char*, void>)sdyalog->ReceiveMetadata)(sdyalog, (int)kind, np, op, sp);
    }
}
