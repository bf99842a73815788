/*
 * Returns text a selector picks from an entry-assembly attribute; a missing attribute is passed to
 * the selector as null.
 */
#region Import Namespaces

using System;
using System.Reflection;

#endregion

namespace BAL.Helpers
{
    public class AssemblyHelper
    {
        public static string GetAssemblyAttribute<T>(Func<T, string> value) where T : Attribute
        {
            T attribute = (T)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(T));
            return value.Invoke(attribute);
        }
    }
}
