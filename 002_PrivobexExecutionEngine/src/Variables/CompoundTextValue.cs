using System.Collections.Immutable;
using System.Text;

namespace Privobex.ExecutionEngine.Variables;

/// <summary>
/// Represents a variable whose value is the concatenation of multiple strings and/or variables, e.g. $foo Bar $(@baz).
/// </summary>
public sealed class CompoundTextValue : TextValueFragment
{
    public CompoundTextValue(IEnumerable<TextValueFragment> values)
    {
        ArgumentNullException.ThrowIfNull(values);

        foreach(var value in values)
        {
            if (value == null)
                throw new ArgumentException("Values cannot be null.");
            // Only fragments that declare their type are checked here; the others are checked
            // after evaluation.
            if (value is IEvaluatedValue evaluatedValue && evaluatedValue.Type != RuntimeValueType.Scalar)
                throw new ArgumentException("Only scalar values can be part of a compound value.");
            // Nesting is refused so the parts stay one flat list, which the bounded-form check in
            // WriteOuter relies on.
            if (value is CompoundTextValue)
                throw new ArgumentException("Compound values cannot contain other compound values.");
        }

        // The sequence is enumerated a second time here, so it must yield the same items as in the
        // check loop.
        this.Values = [.. values];
    }
    public CompoundTextValue(params TextValueFragment[] values) : this((IEnumerable<TextValueFragment>)values)
    {
    }

    public ImmutableArray<TextValueFragment> Values { get; }

    internal override async ValueTask<RuntimeValue> EvaluateAsync(IVariableEvaluationContext context)
    {
        var results = new List<RuntimeValue>(this.Values.Length);
        foreach (var item in this.Values)
        {
            // All parts are evaluated before any text is joined, so an evaluation error stops the
            // whole value before output.
            results.Add(await item.EvaluateAsync(context).ConfigureAwait(false));
        }

        var sb = new StringBuilder();
        foreach (var part in results)
        {
            // Fragments of undeclared type may still produce a list or map, which is rejected
            // here.
            if (part.ValueType != RuntimeValueType.Scalar)
                throw new InvalidOperationException($"Invalid use of {part.ValueType} value inside text expression.");
            // A null scalar adds nothing, so a null part just vanishes from the joined text.
            sb.Append(part.AsString() ?? string.Empty);
        }

        return sb.ToString();
    }

    internal override void WriteOuter(TextWriter writer)
    {
        for (int i = 0; i < this.Values.Length; i++)
        {
            if (i < this.Values.Length - 1
                && this.Values[i] is VariableTextValue v1
                && this.Values[i + 1] is LiteralTextValue v2
                && v2.Text.Length > 0 
                && RuntimeVariableName.IsLegalBasicVariableCharacter(v2.Text[0]))
            {
                // VariableTextValue normally uses the shorter $var$ form only if there's a space afterward...
                // but if the next value is going to be written without a bounding space (like "$foo2")
                // then we need to use the $(var) form so we don't swallow part of what's being written
                v1.Write(writer, enableBoundedForm: true);
            }
            else
            {
                // Other fragments write their own outer form; only a variable followed directly by
                // a name character needs the bounded form.
                this.Values[i].WriteOuter(writer);
            }
        }
    }
}
