/*
 * Represents dotted access to a map entry, as in map.key, for reading and for assignment. The key
 * is fixed at construction and may contain only basic variable characters, because WriteOuter
 * emits it raw after the dot. The map fragment is evaluated on each read or write, and a result
 * that is not a map raises VariableEvaluationException.
 */
namespace Privobex.ExecutionEngine.Variables;

public sealed class MapKeyTextValue : TextValueFragment, IMemberAssignableValue
{
    public MapKeyTextValue(TextValueFragment map, string key)
    {
        ArgumentNullException.ThrowIfNull(map);
        ArgumentException.ThrowIfNullOrEmpty(key);

        // Only fragments that expose IEvaluatedValue can be rejected up front. Any other fragment
        // is checked after evaluation.
        if (map is IEvaluatedValue v && v.Type != RuntimeValueType.Map)
            throw new ArgumentException("Value must be a map.");
        // Keys are limited to characters accepted by
        // RuntimeVariableName.IsLegalBasicVariableCharacter.
        if (!IsLegalKeyName(key))
            throw new ArgumentException("Invalid key.");

        this.Map = map;
        this.Key = key;
    }

    public TextValueFragment Map { get; }
    public string Key { get; }

    public override string ToString() => this.Map.ToString() + "." + this.Key;

    internal override async ValueTask<RuntimeValue> EvaluateAsync(IVariableEvaluationContext context)
    {
        var value = await this.Map.EvaluateAsync(context).ConfigureAwait(false);
        return this.EvaluateInternal(value);
    }

    internal override void WriteOuter(TextWriter writer)
    {
        this.Map.WriteOuter(writer);
        writer.Write('.');
        writer.Write(this.Key);
    }

    private static bool IsLegalKeyName(string s)
    {
        if (string.IsNullOrWhiteSpace(s))
            return false;
        foreach (var c in s)
        {
            if (!RuntimeVariableName.IsLegalBasicVariableCharacter(c))
                return false;
        }
        return true;
    }
    private RuntimeValue EvaluateInternal(RuntimeValue value)
    {
        if (value.ValueType == RuntimeValueType.Map)
        {
            var map = value.AsMap()!;

            try
            {
                // The lookup uses whatever comparer the evaluated map carries. A missing key
                // becomes an evaluation error naming the key.
                return map[this.Key];
            }
            catch (KeyNotFoundException)
            {
                throw new VariableEvaluationException("Key " + this.Key + " not present in the map.");
            }
        }
        else
        {
            throw new VariableEvaluationException("Dot is only valid on map values.");
        }
    }
    async Task IMemberAssignableValue.AssignMemberAsync(RuntimeValue value, IVariableEvaluationContext context)
    {
        var map = await this.Map.EvaluateAsync(context).ConfigureAwait(false);
        if (map.ValueType == RuntimeValueType.Map)
        {
            // Unlike reading, assignment makes no missing-key check. The key goes straight to the
            // map's indexer setter.
            map.AsMap()![this.Key] = value;
        }
        else
        {
            throw new VariableEvaluationException("Dot is only valid on map values.");
        }
    }
}
