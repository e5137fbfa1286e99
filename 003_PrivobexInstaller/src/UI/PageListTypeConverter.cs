/*
 * Converts between a comma-separated string of page type names and a List<Type> of concrete
 * InstallerPageBase subclasses. The list keeps the order of the input and any duplicates.
 * Conversion back produces a comma-joined string of full type names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Privobex.Installer.UI
{
    public sealed class PageListTypeConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) => destinationType == typeof(string);
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string pageTypeNamesString = (string)value ?? string.Empty;

            // On every call this scans the public types of each assembly loaded in the current
            // AppDomain. Types in assemblies that are not loaded yet are not found.
            var validTypes = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetExportedTypes())
                .Where(t => t.IsSubclassOf(typeof(InstallerPageBase)) && !t.IsAbstract)
                .ToList();

            // Entries are trimmed and blank ones dropped. For example, "A, ,B" yields "A" and "B",
            // and a null value yields an empty list.
            var pageTypeNames = pageTypeNamesString
                .Split(',')
                .Select(s => s.Trim())
                .Where(s => !string.IsNullOrWhiteSpace(s));

            var types = new List<Type>();

            foreach (var pageTypeString in pageTypeNames)
            {
                // A name matches on either the full or the simple type name. If two assemblies
                // export the same simple name, the first one found wins.
                var type = validTypes.FirstOrDefault(t => t.FullName == pageTypeString || t.Name == pageTypeString);

                if (type == null)
                    throw new NotSupportedException(string.Format("Page type {0} could not be found.", pageTypeString));

                types.Add(type);
            }

            return types;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType != typeof(string))
                throw new NotSupportedException();

            var types = (IEnumerable<Type>)value;
            if (types == null)
                return null;

            // Full names are always written, so a string that used short names comes back in full
            // form after a round trip.
            return string.Join(",", types.Select(t => t.FullName));
        }
    }
}
