/*
 * Represents indexing into a list or map, as in value[index], for both reading and assignment.
 * Both paths evaluate the target first and the index second, then branch on the kind of target. A
 * vector takes an integer index and a map takes a string key. The constructor rejects only
 * fragments whose kind is already declared; other fragments are checked after evaluation.
 */
namespace Privobex.ExecutionEngine.Variables;

public sealed class IndexedTextValue : TextValueFragment, IMemberAssignableValue
{
    public IndexedTextValue(TextValueFragment value, TextValueFragment index)
    {
        ArgumentNullException.ThrowIfNull(value);
        ArgumentNullException.ThrowIfNull(index);
        // Only fragments that expose IEvaluatedValue can be checked here. Any other fragment
        // passes, and its kind is known only after evaluation.
        if (value is IEvaluatedValue e1 && e1.Type == RuntimeValueType.Scalar)
            throw new ArgumentException("Value must be a vector or a map.");
        if (index is IEvaluatedValue e2 && e2.Type != RuntimeValueType.Scalar)
            throw new ArgumentException("Index must be a scalar.");

        this.Value = value;
        this.Index = index;
    }

    public TextValueFragment Value { get; }
    public TextValueFragment Index { get; }

    public override string ToString() => this.Value.ToString() + "[" + this.Index.ToString() + "]";

    internal override async ValueTask<RuntimeValue> EvaluateAsync(IVariableEvaluationContext context)
    {
        var value = await this.Value.EvaluateAsync(context).ConfigureAwait(false);
        var index = await this.Index.EvaluateAsync(context).ConfigureAwait(false);
        return this.EvaluateInternal(value, index);
    }

    internal override void WriteOuter(TextWriter writer)
    {
        this.Value.WriteOuter(writer);
        writer.Write('[');
        this.Index.WriteInner(writer);
        writer.Write(']');
    }

    private RuntimeValue EvaluateInternal(RuntimeValue value, RuntimeValue index)
    {
        if (value.ValueType == RuntimeValueType.Vector)
        {
            // A null result from AsInt32 rejects the index before the list is touched.
            if (index.AsInt32() is not int i)
                throw new VariableEvaluationException($"Invalid list index for {this.Value}; the value must be a nonnegative integer.");

            var list = value.AsList()!;

            try
            {
                // An IndexOutOfRangeException from the list is turned into an evaluation error
                // naming the index. Other exceptions pass through unchanged.
                return list[i];
            }
            catch (IndexOutOfRangeException)
            {
                throw new VariableEvaluationException($"Index {i} is outside the bounds of the list.");
            }
        }
        else if (value.ValueType == RuntimeValueType.Map)
        {
            if (index.AsString() is not string key)
                throw new VariableEvaluationException($"Invalid map key for {this.Value}; the key must be a string.");

            var map = value.AsMap()!;

            try
            {
                // A missing key surfaces as KeyNotFoundException from the map and is rethrown as
                // an evaluation error naming the key.
                return map[key];
            }
            catch (KeyNotFoundException)
            {
                throw new VariableEvaluationException($"Key " + key + " not present in the map.");
            }
        }
        else
        {
            throw new VariableEvaluationException("Indexer is only valid on list or map values.");
        }
    }
    private void AssignMemberInternal(RuntimeValue value, RuntimeValue instance, RuntimeValue index)
    {
        // Unlike the read path, this picks its branch by whether AsList or AsMap returns an
        // instance, not by ValueType. It then writes into that returned instance.
        if (instance.AsList() is RuntimeListValue list)
        {
            // The write path rejects negative indexes explicitly. An index past the end is left to
            // the list's own setter.
            if (index.AsInt32() is not int i || i < 0)
                throw new VariableEvaluationException($"Invalid list index for {this.Value}; the value must be a nonnegative integer.");
            list[i] = value;
        }
        else if (instance.AsMap() is RuntimeMapValue map)
        {
            if (index.AsString() is not string key)
                throw new VariableEvaluationException($"Invalid map key for {this.Value}; the key must be a string.");
            map[key] = value;
        }
        else
        {
            // This path throws InvalidOperationException, while the read path throws
            // VariableEvaluationException for the same kind of target.
            throw new InvalidOperationException("Indexer is only valid on lists and maps.");
        }
    }

    /// <summary>
    /// Evaluates the target before the index, in the same order as EvaluateAsync, so any effects of
    /// either expression happen in the same sequence for reads and writes.
    /// </summary>
    async Task IMemberAssignableValue.AssignMemberAsync(RuntimeValue value, IVariableEvaluationContext context)
    {
        var instance = await this.Value.EvaluateAsync(context).ConfigureAwait(false);
        var index = await this.Index.EvaluateAsync(context).ConfigureAwait(false);
        this.AssignMemberInternal(value, instance, index);
    }
}
