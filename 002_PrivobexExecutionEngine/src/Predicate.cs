using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine;

/// <summary>
/// A condition of an if statement.
/// </summary>
public abstract class Predicate
{
    private protected Predicate() { }

    public abstract void Write(ScriptWriter writer);
    internal abstract ValueTask<bool> EvaluateAsync(ExecuterThread executer);

    public override string ToString()
    {
        using var text = new StringWriter();
        this.Write(new ScriptWriter(text));
        return text.ToString();
    }

    /// <summary>
    /// Writes an operand, in parentheses when it is built from an operator that binds more loosely.
    /// </summary>
    private protected static void WriteOperand(ScriptWriter writer, Predicate operand, bool parenthesize)
    {
        if (parenthesize)
            writer.Write('(');
        operand.Write(writer);
        if (parenthesize)
            writer.Write(')');
    }
}

/// <summary>
/// True when its value evaluates to true.
/// </summary>
public sealed class TruePredicate(string value) : Predicate
{
    public string Value { get; } = value ?? throw new ArgumentNullException(nameof(value));

    public override void Write(ScriptWriter writer) => writer.WriteLiteral(this.Value, PredicateDelimiters);
    internal override ValueTask<bool> EvaluateAsync(ExecuterThread executer) => executer.EvaluateAsync(this);

    internal static readonly char[] PredicateDelimiters = ['&', '|', '=', '!', '(', ')', '{'];
}

/// <summary>
/// True when both values evaluate to equal values.
/// </summary>
public sealed class EqualityPredicate(string value1, string value2) : Predicate
{
    public string Value1 { get; } = value1 ?? throw new ArgumentNullException(nameof(value1));
    public string Value2 { get; } = value2 ?? throw new ArgumentNullException(nameof(value2));

    public override void Write(ScriptWriter writer)
    {
        writer.WriteLiteral(this.Value1, TruePredicate.PredicateDelimiters);
        writer.Write(" == ");
        writer.WriteLiteral(this.Value2, TruePredicate.PredicateDelimiters);
    }
    internal override ValueTask<bool> EvaluateAsync(ExecuterThread executer) => executer.EvaluateAsync(this);
}

/// <summary>
/// True when the values evaluate to different values.
/// </summary>
public sealed class InequalityPredicate(string value1, string value2) : Predicate
{
    public string Value1 { get; } = value1 ?? throw new ArgumentNullException(nameof(value1));
    public string Value2 { get; } = value2 ?? throw new ArgumentNullException(nameof(value2));

    public override void Write(ScriptWriter writer)
    {
        writer.WriteLiteral(this.Value1, TruePredicate.PredicateDelimiters);
        writer.Write(" != ");
        writer.WriteLiteral(this.Value2, TruePredicate.PredicateDelimiters);
    }
    internal override ValueTask<bool> EvaluateAsync(ExecuterThread executer) => executer.EvaluateAsync(this);
}

/// <summary>
/// Negates its operand.
/// </summary>
public sealed class NotPredicate(Predicate predicate) : Predicate
{
    public Predicate Predicate { get; } = predicate ?? throw new ArgumentNullException(nameof(predicate));

    public override void Write(ScriptWriter writer)
    {
        writer.Write('!');
        WriteOperand(writer, this.Predicate, this.Predicate is not TruePredicate);
    }
    internal override async ValueTask<bool> EvaluateAsync(ExecuterThread executer) => !await this.Predicate.EvaluateAsync(executer).ConfigureAwait(false);
}

/// <summary>
/// True when both operands are true; the right one is evaluated only when the left one is.
/// </summary>
public sealed class AndPredicate(Predicate left, Predicate right) : Predicate
{
    public Predicate Left { get; } = left ?? throw new ArgumentNullException(nameof(left));
    public Predicate Right { get; } = right ?? throw new ArgumentNullException(nameof(right));

    public override void Write(ScriptWriter writer)
    {
        WriteOperand(writer, this.Left, this.Left is AndPredicate or OrPredicate);
        writer.Write(" && ");
        WriteOperand(writer, this.Right, this.Right is AndPredicate or OrPredicate);
    }
    internal override async ValueTask<bool> EvaluateAsync(ExecuterThread executer) => await this.Left.EvaluateAsync(executer).ConfigureAwait(false) && await this.Right.EvaluateAsync(executer).ConfigureAwait(false);
}

/// <summary>
/// True when either operand is true; the right one is evaluated only when the left one is false.
/// </summary>
public sealed class OrPredicate(Predicate left, Predicate right) : Predicate
{
    public Predicate Left { get; } = left ?? throw new ArgumentNullException(nameof(left));
    public Predicate Right { get; } = right ?? throw new ArgumentNullException(nameof(right));

    public override void Write(ScriptWriter writer)
    {
        WriteOperand(writer, this.Left, this.Left is AndPredicate or OrPredicate);
        writer.Write(" || ");
        WriteOperand(writer, this.Right, this.Right is AndPredicate or OrPredicate);
    }
    internal override async ValueTask<bool> EvaluateAsync(ExecuterThread executer) => await this.Left.EvaluateAsync(executer).ConfigureAwait(false) || await this.Right.EvaluateAsync(executer).ConfigureAwait(false);
}
