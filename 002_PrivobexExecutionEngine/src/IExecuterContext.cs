using System.Collections.Generic;

namespace Privobex.ExecutionEngine
{
    /// <summary>
    /// View of executer state passed to host callbacks during evaluation.
    /// </summary>
    public interface IExecuterContext
    {
        Statement CurrentStatement { get; }
        object ExternalContext { get; }

        RuntimeValue? GetVariableValue(string variableName);
        /// <summary>
        /// Ordered innermost to outermost.
        /// </summary>
        IEnumerable<AnonymousBlockStatement> GetContainingBlocks();
        IEnumerable<IRuntimeVariable> GetAllVariables();
    }
}
