/*
 * Represents a call such as $Fn(a, b) inside a parsed value expression. Evaluation computes every
 * argument first, then passes the name and the values to the evaluation context. Writing turns the
 * call back into script text that the parser can read again.
 */
using System.Collections.Immutable;

namespace Privobex.ExecutionEngine.Variables;

/// <summary>
/// A call of a variable function, such as $Fn(a, b); the sigil tells the type of its result.
/// </summary>
public sealed class FunctionTextValue : TextValueFragment, IEvaluatedValue
{
    public FunctionTextValue(RuntimeVariableName functionName, IEnumerable<TextValueFragment> arguments)
    {
        this.FunctionName = functionName ?? throw new ArgumentNullException(nameof(functionName));
        ArgumentNullException.ThrowIfNull(arguments);
        // Copies the arguments into an immutable array, enumerating the sequence once.
        this.Arguments = [.. arguments];
    }

    public RuntimeVariableName FunctionName { get; }
    public ImmutableArray<TextValueFragment> Arguments { get; }
    RuntimeValueType IEvaluatedValue.Type => this.FunctionName.Type;

    internal override async ValueTask<RuntimeValue> EvaluateAsync(IVariableEvaluationContext context)
    {
        // Arguments are evaluated left to right before the function is called.
        var args = new List<RuntimeValue>(this.Arguments.Length);
        foreach (var arg in this.Arguments)
            args.Add(await arg.EvaluateAsync(context).ConfigureAwait(false));

        // A null context and a null result from the context both end in the exception below.
        if (context != null)
        {
            var result = await context.TryEvaluateFunctionAsync(this.FunctionName, args).ConfigureAwait(false);
            if (result.HasValue)
                return result.Value;
        }

        throw new VariableEvaluationException($"Could not resolve variable function {this.FunctionName}.");
    }

    internal override void WriteOuter(TextWriter writer)
    {
        writer.Write(this.FunctionName.ToString());
        writer.Write('(');
        for (int i = 0; i < this.Arguments.Length; i++)
        {
            if (i > 0)
                writer.Write(", ");
            // Inner writing escapes ',' and ')' with `, so a literal argument a,b is written a`,b
            // and is read back as one argument.
            this.Arguments[i].WriteInner(writer);
        }
        writer.Write(')');
    }
}
