/*
 * Adds an Assembly extension that reads the informational version attribute, which may be absent,
 * and the assembly name's version, and passes both to AH.CoalesceString.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace Privobex.Installer
{
    public static class Extensions
    {
        public static string GetInformationalVersion(this Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));

            return AH.CoalesceString(
                assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion,
                assembly.GetName().Version.ToString());
        }
    }
}
