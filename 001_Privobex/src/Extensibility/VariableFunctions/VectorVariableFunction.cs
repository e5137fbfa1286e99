using System;
using System.Collections;
using System.Collections.Generic;
using Privobex.ExecutionEngine;

namespace Privobex.Extensibility.VariableFunctions
{
    /// <summary>
    /// Used to evaluate variables to multiple values.
    /// </summary>
    public abstract class VectorVariableFunction : VariableFunction
    {
        public sealed override RuntimeValue Evaluate(IVariableFunctionContext context)
        {
            // A null result becomes an empty vector instead of a null value.
            return new RuntimeValue(Wrap(this.EvaluateVector(context) ?? Array.Empty<RuntimeValue>()));

            // Strings are wrapped whole before the enumerable check, which would otherwise split
            // them into characters; nested sequences become nested vectors.
            static IEnumerable<RuntimeValue> Wrap(IEnumerable source)
            {
                foreach (var item in source)
                {
                    if (item is RuntimeValue value)
                        yield return value;
                    else if (item is string s)
                        yield return new RuntimeValue(s);
                    else if (item is IEnumerable enumerable)
                        yield return new RuntimeValue(Wrap(enumerable));
                    else
                        yield return new RuntimeValue(item?.ToString() ?? string.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the value of the evaluated variable.
        /// </summary>
        /// <param name="context">Context providing values for parameters.</param>
        /// <returns>Value of the evaluated variable.</returns>
        protected abstract IEnumerable EvaluateVector(IVariableFunctionContext context);
    }
}
