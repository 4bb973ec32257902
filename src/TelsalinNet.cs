/*
 * Helpers that the bridge's reflection code shares: empty arrays, type tests and the .NET
 * install folder (Utils), the per-assembly metadata cache (Globals) and the kinds of match that
 * name completion reports (DotNetSense.MatchTypes).
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace TelsalinNet
{
    internal static class Utils
    {
        internal static readonly Type[] EmptyTypeArray = new Type[0];
        internal static readonly object[] EmptyObjectArray = new object[0];

        internal static bool IsTargetInvocationException(Exception e)
        {
            return e is TargetInvocationException;
        }

        internal static bool IsThreadAbortException(Exception e)
        {
            return e is ThreadAbortException;
        }

        internal static bool ObjectIsArray(object o)
        {
            return o is Array;
        }

        internal static bool Type_IsSystemArray(Type t)
        {
            return t == typeof(Array);
        }

        /// <summary>The name of the type's default member, or null when it has none.</summary>
        internal static string FindDefaultProperty(Type t)
        {
            object[] aa = t.GetCustomAttributes(typeof(DefaultMemberAttribute), true);
            return aa.Length == 0 ? null : ((DefaultMemberAttribute)aa[0]).MemberName;
        }

        /// <summary>The .NET install folder, ending with a path separator.</summary>
        internal static string NetInstallDir()
        {
            string dir = RuntimeEnvironment.GetRuntimeDirectory();
            return dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar;
        }
    }

    internal static class Globals
    {
        internal static AssemblyMetaDataCache CreateMetaDataCache(Assembly a)
        {
            return new AssemblyMetaDataCache(a);
        }
    }

    namespace DotNetSense
    {
        [Flags]
        internal enum MatchTypes
        {
            UNKNOWN = 0, NAMESPACE = 1, PARTIAL = 2, CLASS = 4, NESTED_TYPE = 8, METHOD = 16, FIELD = 32, PROPERTY = 64
        }
    }
}
