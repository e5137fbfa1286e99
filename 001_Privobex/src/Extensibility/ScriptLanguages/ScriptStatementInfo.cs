/*
 * Immutable record of a script call: the script name, its parameter values keyed by name, and an
 * operation Type.
 */
using System;
using System.Collections.Generic;

namespace Privobex.Extensibility.ScriptLanguages
{
    public sealed class ScriptStatementInfo
    {
        /// <summary>
        /// A blank script name, a null operation type or a null parameter dictionary throws
        /// ArgumentNullException, checked in that order. An empty dictionary is accepted.
        /// </summary>
        public ScriptStatementInfo(string scriptName, IReadOnlyDictionary<string, string> parameters, Type operationType)
        {
            if (string.IsNullOrWhiteSpace(scriptName))
                throw new ArgumentNullException(nameof(scriptName));
            else if (operationType == null)
                throw new ArgumentNullException(nameof(operationType));

            this.ScriptName = scriptName;
            this.Parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
            this.OperationType = operationType;
        }

        public string ScriptName { get; }
        public IReadOnlyDictionary<string, string> Parameters { get; }
        public Type OperationType { get; }
    }
}
