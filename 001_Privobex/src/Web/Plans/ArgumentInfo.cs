/*
 * Wraps a reflected property and answers questions about it by reading its attributes on each
 * access. Nothing is cached, so every read repeats the reflection lookup. With a null property,
 * each member returns null or false, except Browsable, which returns true.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Configurations;

namespace Privobex.Web.Plans
{
    [Obsolete]
    internal readonly struct ArgumentInfo
    {
        private readonly PropertyInfo property;
        private ArgumentInfo(PropertyInfo p) => this.property = p;
        public PropertyInfo Property => this.property;
        /// <summary>
        /// Defaults to true when no BrowsableAttribute is present.
        /// </summary>
        public bool Browsable => this.property?.GetCustomAttribute<BrowsableAttribute>()?.Browsable ?? true;
        public string Name => this.property?.Name;
        /// <summary>
        /// Falls back to the property name when there is no DisplayNameAttribute.
        /// </summary>
        public string DisplayName => this.property?.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.property?.Name;
        public string Alias => this.property?.GetCustomAttribute<ScriptAliasAttribute>()?.Alias;
        public bool IsOutput => this.property?.GetCustomAttribute<OutputAttribute>() != null;
        public bool IsRequired => this.property?.GetCustomAttribute<RequiredAttribute>() != null;
        public bool IsKey => this.property?.GetCustomAttribute<ConfigurationKeyAttribute>() != null;
        public string Category => this.property?.GetCustomAttribute<CategoryAttribute>()?.Category;
        /// <summary>
        /// True only when the declaring type's DefaultPropertyAttribute names this property,
        /// compared by exact, case-sensitive name.
        /// </summary>
        public bool IsDefault => (this.property != null)
            ? (this.property.Name == this.property.DeclaringType.GetCustomAttribute<DefaultPropertyAttribute>()?.Name)
            : false;
        /// <summary>
        /// Typed as object because the DefaultValueAttribute fallback can hold a value of any type.
        /// </summary>
        public object PlaceholderText => this.property?.GetCustomAttribute<PlaceholderTextAttribute>()?.Text
            ?? this.property?.GetCustomAttribute<DefaultValueAttribute>()?.Value;
        public Type EditorType => this.property?.GetCustomAttribute<CustomEditorAttribute>()?.EditorType;
        public static ArgumentInfo Get(PropertyInfo prop) => new ArgumentInfo(prop);
    }
}
