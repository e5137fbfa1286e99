/*
 * Holds a literal list of text fragments that evaluates to a vector runtime value and writes back
 * in the @(a, b, c) form. The items are turned into an immutable array at construction, and null
 * elements are refused there. Evaluation and writing can then walk the items without further
 * checks.
 */
using System.Collections.Immutable;

namespace Privobex.ExecutionEngine.Variables;

public sealed class ArrayTextValue : TextValueFragment, IEvaluatedValue
{
    public ArrayTextValue(IEnumerable<TextValueFragment> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        this.Items = items.ToImmutableArray();

        foreach (var item in this.Items)
        {
            if (item == null)
                throw new ArgumentException("Array elements cannot be null.");
        }
    }
    /// <summary>
    /// The cast selects the IEnumerable constructor, so this params overload does not call itself.
    /// </summary>
    public ArrayTextValue(params TextValueFragment[] items) : this((IEnumerable<TextValueFragment>)items)
    {
    }

    public ImmutableArray<TextValueFragment> Items { get; }

    RuntimeValueType IEvaluatedValue.Type => RuntimeValueType.Vector;

    public override string ToString() => "@(" + string.Join(", ", (IEnumerable<TextValueFragment>)this.Items) + ")";

    internal override async ValueTask<RuntimeValue> EvaluateAsync(IVariableEvaluationContext context)
    {
        var values = new RuntimeValue[this.Items.Length];
        // Items are evaluated one at a time in list order, each awaited before the next starts.
        // Any effects on the context therefore happen left to right.
        for (int i = 0; i < values.Length; i++)
        {
            values[i] = await this.Items[i].EvaluateAsync(context).ConfigureAwait(false);
        }

        return new RuntimeValue(values);
    }

    internal override void WriteOuter(TextWriter writer)
    {
        writer.Write("@(");

        // Puts ", " between items but not before the first one. An empty list writes "@()".
        bool isFirst = true;
        foreach (var item in this.Items)
        {
            if (!isFirst)
                writer.Write(", ");
            else
                isFirst = false;

            item.WriteInner(writer);
        }

        writer.Write(')');
    }
}
