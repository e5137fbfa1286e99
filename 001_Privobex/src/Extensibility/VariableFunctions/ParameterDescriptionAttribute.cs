#nullable enable

using System;
using Privobex.Documentation;
using Privobex.Serialization;

namespace Privobex.Extensibility.VariableFunctions
{
    /// <summary>
    /// Provides the name of variable function's parameter and a description of the variable function's parameter. This
    /// attribute cannot be inherited.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class ParameterDescriptionAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterDescriptionAttribute"/> class.
        /// </summary>
        /// <param name="index">zero-based index of the parameter this documentation applies to.</param>
        /// <param name="name">Name of the parameter this documentation applies to.</param>
        public ParameterDescriptionAttribute(int index, string name)
        {
            // Index ties this description to the parameter at that zero-based position.
            this.Index = index;
            // A null name is stored as empty so Name is never null.
            this.Name = name ?? string.Empty;
        }

        /// <summary>
        /// Gets the zero-based index of the parameter this documentation applies to.
        /// </summary>
        public int Index { get; }
        /// <summary>
        /// Gets the name of the parameter this documentation applies to.
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Gets or sets a summary of the parameter.
        /// </summary>
        public string? Summary { get; set; }
        /// <summary>
        /// Gets or sets a value indicating if the parameter is required.
        /// </summary>
        public bool IsRequired { get; set; }
    }
}
