using System.Collections.Immutable;
using Privobex.ExecutionEngine.Parser;

namespace Privobex.ExecutionEngine.Variables;

/// <summary>
/// A value expression of the script language, parsed into text value fragments: literal text,
/// variables ($x, @x, %x, ${x}, $(x)), lists @(a, b), maps %(k: v), grouping $(expr), function
/// calls $Fn(args), indexers [i] and map keys .key.
/// </summary>
public sealed class ProcessedString
{
    public ProcessedString(TextValueFragment value) => this.Value = value ?? throw new ArgumentNullException(nameof(value));

    /// <summary>
    /// Gets the whole expression as one fragment.
    /// </summary>
    public TextValueFragment Value { get; }
    /// <summary>
    /// Gets the parts of a compound expression, or the expression itself when it has one part.
    /// </summary>
    public ImmutableArray<TextValueFragment> Values => this.Value is CompoundTextValue c ? c.Values : [this.Value];

    /// <exception cref="FormatException">The text is not a valid expression.</exception>
    public static ProcessedString Parse(string? text)
    {
        var processor = new TextProcessor(new RewindableReader(new StringReader(text ?? string.Empty)), false);
        var fragments = new List<TextValueFragment>();
        while (processor.ReadNext() is { } fragment)
            fragments.Add(fragment);

        return new ProcessedString(TextProcessor.Combine(fragments));
    }

    public ValueTask<RuntimeValue> EvaluateValueAsync(IVariableEvaluationContext? context) => this.Value.EvaluateAsync(context!);

    /// <summary>
    /// Assigns a value to the member this expression names, such as @list[0] or %map.key.
    /// </summary>
    public Task AssignMemberAsync(RuntimeValue value, IVariableEvaluationContext context)
    {
        if (this.Value is not IMemberAssignableValue member)
            throw new VariableEvaluationException($"Cannot assign a value to {this}.");

        return member.AssignMemberAsync(value, context);
    }

    /// <summary>
    /// Writes the expression as script text.
    /// </summary>
    public override string ToString()
    {
        using var writer = new StringWriter();
        this.Value.WriteOuter(writer);
        return writer.ToString();
    }
}
