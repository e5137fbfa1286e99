/*
 * Holds a literal map from keys to text fragments that evaluates to a map runtime value and writes
 * back in the %(key: value, ...) form. Keys compare case-insensitively both in the stored map and
 * in the evaluated result.
 */
using System.Collections.Immutable;

namespace Privobex.ExecutionEngine.Variables;

public sealed class MapTextValue : TextValueFragment, IEvaluatedValue
{
    public MapTextValue(IReadOnlyDictionary<string, TextValueFragment> dictionary)
    {
        ArgumentNullException.ThrowIfNull(dictionary);

        // Source keys that differ only in case, such as "A" and "a", collide under
        // OrdinalIgnoreCase and make ToImmutableDictionary throw ArgumentException.
        this.Map = dictionary.ToImmutableDictionary(StringComparer.OrdinalIgnoreCase);
    }
    public MapTextValue(IReadOnlyDictionary<string, string> dictionary)
    {
        ArgumentNullException.ThrowIfNull(dictionary);

        // Each string value is wrapped in a LiteralTextValue fragment. The same case-insensitive
        // collision rule applies to the keys.
        this.Map = dictionary.ToImmutableDictionary(i => i.Key, i => (TextValueFragment)new LiteralTextValue(i.Value), StringComparer.OrdinalIgnoreCase);
    }

    public IReadOnlyDictionary<string, TextValueFragment> Map { get; }

    RuntimeValueType IEvaluatedValue.Type => RuntimeValueType.Map;

    internal override async ValueTask<RuntimeValue> EvaluateAsync(IVariableEvaluationContext context)
    {
        // Case-insensitive, like the source map.
        var map = new Dictionary<string, RuntimeValue>(StringComparer.OrdinalIgnoreCase);
        // Entries are evaluated one at a time, each awaited before the next starts.
        foreach (var item in this.Map)
        {
            map[item.Key] = await item.Value.EvaluateAsync(context).ConfigureAwait(false);
        }
        return new RuntimeValue(map);
    }

    internal override void WriteOuter(TextWriter writer)
    {
        writer.Write("%(");

        bool isFirst = true;
        // Entries are written in the immutable dictionary's enumeration order, which may differ
        // from the order of the source dictionary.
        foreach (var item in this.Map)
        {
            if (!isFirst)
                writer.Write(", ");
            else
                isFirst = false;

            writer.Write(item.Key);
            writer.Write(": ");
            item.Value.WriteInner(writer);
        }

        writer.Write(')');
    }
}
