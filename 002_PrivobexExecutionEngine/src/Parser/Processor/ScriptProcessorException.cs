/*
 * Carries an optional script location with the error; the token overload takes that token's
 * location, or null when the token is null.
 */
using Privobex.ExecutionEngine.Parser.Tokenizer;

namespace Privobex.ExecutionEngine.Parser.Processor;

internal sealed class ScriptProcessorException : Exception
{
    public ScriptProcessorException(string message, ScriptLocation? location = null) : base(message) => this.Location = location;
    public ScriptProcessorException(string message, Token? token) : this(message, token?.Location) { }
    public ScriptLocation? Location { get; }
}
