#nullable enable

using Privobex.ExecutionEngine;

namespace Privobex.Extensibility.VariableFunctions
{
    /// <summary>
    /// Used to evaluate variables to a single value.
    /// </summary>
    public abstract class ScalarVariableFunction : VariableFunction
    {
        /// <summary>
        /// The scalar result becomes its string form; a null result becomes an empty string rather
        /// than a null value.
        /// </summary>
        public sealed override RuntimeValue Evaluate(IVariableFunctionContext context) => this.EvaluateScalar(context)?.ToString() ?? string.Empty;

        /// <summary>
        /// Gets the value of the evaluated variable.
        /// </summary>
        /// <param name="context">Context providing values for parameters.</param>
        /// <returns>Value of the evaluated variable.</returns>
        protected abstract object? EvaluateScalar(IVariableFunctionContext context);
    }
}
