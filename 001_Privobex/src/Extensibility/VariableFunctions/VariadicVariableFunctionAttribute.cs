#nullable enable

using System;
using Privobex.Documentation;

namespace Privobex.Extensibility.VariableFunctions
{
    /// <summary>
    /// Documentation for variable functions with a variable-length argument list. This class cannot be inherited.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class VariadicVariableFunctionAttribute : Attribute
    {
        /// <summary>
        /// Names the property that receives arguments left over after the indexed parameters.
        /// </summary>
        public VariadicVariableFunctionAttribute(string variadicPropertyName)
        {
            this.VariadicPropertyName = variadicPropertyName;
        }

        public string VariadicPropertyName { get; }
    }
}
