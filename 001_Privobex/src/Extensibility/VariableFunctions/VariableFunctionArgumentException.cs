/*
 * Signals that a variable function received an invalid argument; because it derives from
 * VariableFunctionException, it is caught together with other variable function errors.
 */
using System;

namespace Privobex.Extensibility.VariableFunctions
{
    public class VariableFunctionArgumentException : VariableFunctionException
    {
        public VariableFunctionArgumentException()
            : base("An argument has an invalid value.")
        {
        }

        public VariableFunctionArgumentException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The name is appended to the message, so "Bad." and "x" give "Bad. Argument name: x".
        /// </summary>
        public VariableFunctionArgumentException(string message, string argumentName)
            : base(message + " Argument name: " + argumentName)
        {
        }

        public VariableFunctionArgumentException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
