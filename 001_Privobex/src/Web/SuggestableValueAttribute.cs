/*
 * Marks a property as having suggested values, either from a provider type or from a fixed list.
 * Each constructor sets only its own property and leaves the other one null.
 */
using System;
using Privobex.Extensibility;

namespace Privobex.Web
{
    [AttributeUsage(validOn: AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class SuggestableValueAttribute : Attribute
    {
        public SuggestableValueAttribute(Type suggestionProvider)
        {
            this.SuggestionProvider = suggestionProvider;
        }

        public SuggestableValueAttribute(params string[] staticValues)
        {
            this.StaticValues = staticValues;
        }

        public string[] StaticValues { get; }
        public Type SuggestionProvider { get; }
    }
}
