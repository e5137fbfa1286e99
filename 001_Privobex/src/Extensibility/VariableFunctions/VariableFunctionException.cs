/*
 * Base exception for variable function failures, from which the argument exceptions derive; its
 * constructors pass the message and inner exception straight to Exception.
 */
using System;
using Privobex.ExecutionEngine;

namespace Privobex.Extensibility.VariableFunctions
{
    public class VariableFunctionException : Exception
    {
        public VariableFunctionException()
        {
        }

        public VariableFunctionException(string message)
            : base(message)
        {
        }

        public VariableFunctionException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
