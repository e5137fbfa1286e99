using Privobex.ExecutionEngine;

namespace Privobex.Extensibility.VariableFunctions
{
    /// <summary>
    /// Base class for extension variable functions.
    /// </summary>
    [AppliesTo(PrivobexProduct.BuildMaster | PrivobexProduct.ProGet | PrivobexProduct.Otter)]
    public abstract class VariableFunction
    {
        /// <summary>
        /// Performs the processing required to convert the variable's value to an object that can be converted into an enumerable or scalar value type.
        /// </summary>
        /// <param name="context">Context in which the function was called.</param>
        public abstract RuntimeValue Evaluate(IVariableFunctionContext context);
    }
}
