/*
 * Holds one run-only dynamic assembly, created once by the static constructor in the current
 * AppDomain and handed to every caller by GetAssembly.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;



public class TelsalinDelegateAssembly
{
    static AssemblyBuilder _assembly = null;

    public static AssemblyBuilder GetAssembly()
    {
        return _assembly;
    }

    static TelsalinDelegateAssembly()
    {
        AssemblyName name = new AssemblyName();

        name.Name = "Telsalin APL Delegate Assembly";

        TelsalinDelegateAssembly._assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Run);
    }

}
