/*
 * Signals a missing required argument and can be caught as VariableFunctionArgumentException; the
 * name "count" gives the message: Missing argument "count".
 */
namespace Privobex.Extensibility.VariableFunctions
{
    public class VariableFunctionArgumentMissingException : VariableFunctionArgumentException
    {
        public VariableFunctionArgumentMissingException()
            : base("A required argument is missing.")
        {
        }

        public VariableFunctionArgumentMissingException(string argumentName)
            : base("Missing argument \"" + argumentName + "\"")
        {
        }
    }
}
