using System.Collections.Generic;
using Privobex.ExecutionEngine;

namespace Privobex.Extensibility.Operations
{
    /// <summary>
    /// Provides support to handle records with arguments that are not strictly defined.
    /// </summary>
    public interface ICustomArgumentMapper
    {
        /// <summary>
        /// Unlike the two write-only members, this can be read back, so the operation's output
        /// values can be collected from it.
        /// </summary>
        IDictionary<string, RuntimeValue> OutArguments { get; set; }
        /// <summary>
        /// Write-only, like the next member, so inputs are pushed in and never read back through
        /// this interface.
        /// </summary>
        RuntimeValue DefaultArgument { set; }
        IReadOnlyDictionary<string, RuntimeValue> NamedArguments { set; }
    }
}
