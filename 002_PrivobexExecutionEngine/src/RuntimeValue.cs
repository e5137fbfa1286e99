using System.Globalization;

namespace Privobex.ExecutionEngine;

/// <summary>
/// A script value: a scalar (text), a vector (list of values) or a map (named values).
/// </summary>
public readonly struct RuntimeValue : IEquatable<RuntimeValue>
{
    private readonly string? scalar;
    private readonly RuntimeListValue? list;
    private readonly RuntimeMapValue? map;

    public RuntimeValue(string? value) => this.scalar = value;
    public RuntimeValue(IEnumerable<RuntimeValue> values)
    {
        ArgumentNullException.ThrowIfNull(values);
        this.list = values as RuntimeListValue ?? new RuntimeListValue(values);
    }
    public RuntimeValue(IDictionary<string, RuntimeValue> map)
    {
        ArgumentNullException.ThrowIfNull(map);
        this.map = map as RuntimeMapValue ?? new RuntimeMapValue(map);
    }

    public RuntimeValueType ValueType => this.list != null ? RuntimeValueType.Vector : this.map != null ? RuntimeValueType.Map : RuntimeValueType.Scalar;

    public static implicit operator RuntimeValue(string? value) => new(value);
    public static implicit operator bool(RuntimeValue value) => value.AsBoolean() == true;
    public static bool operator ==(RuntimeValue a, RuntimeValue b) => a.Equals(b);
    public static bool operator !=(RuntimeValue a, RuntimeValue b) => !a.Equals(b);

    /// <summary>
    /// Returns an empty value of the specified type.
    /// </summary>
    public static RuntimeValue Default(RuntimeValueType type) => type switch
    {
        RuntimeValueType.Vector => new RuntimeValue(Array.Empty<RuntimeValue>()),
        RuntimeValueType.Map => new RuntimeValue(new Dictionary<string, RuntimeValue>()),
        _ => new RuntimeValue(string.Empty)
    };

    /// <summary>
    /// Returns the text of a scalar, or null for a vector or a map.
    /// </summary>
    public string? AsString() => this.ValueType == RuntimeValueType.Scalar ? this.scalar ?? string.Empty : null;
    public bool? AsBoolean() => bool.TryParse(this.AsString(), out var b) ? b : null;
    public int? AsInt32() => int.TryParse(this.AsString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : null;
    public IEnumerable<RuntimeValue>? AsEnumerable() => this.list;
    public IDictionary<string, RuntimeValue>? AsDictionary() => this.map;
    internal RuntimeListValue? AsList() => this.list;
    internal RuntimeMapValue? AsMap() => this.map;

    public bool Equals(RuntimeValue other)
    {
        if (this.ValueType != other.ValueType)
            return false;

        return this.ValueType switch
        {
            RuntimeValueType.Vector => this.list!.Equals(other.list),
            RuntimeValueType.Map => this.map!.Equals(other.map),
            _ => string.Equals(this.AsString(), other.AsString(), StringComparison.Ordinal)
        };
    }
    public override bool Equals(object? obj) => obj is RuntimeValue v && this.Equals(v);
    public override int GetHashCode() => this.ValueType == RuntimeValueType.Scalar ? StringComparer.Ordinal.GetHashCode(this.AsString()!) : (int)this.ValueType;

    /// <summary>
    /// Writes the value as a script would: text as is, @(a, b) for a vector and %(k: v) for a map.
    /// </summary>
    public override string ToString() => this.ValueType switch
    {
        RuntimeValueType.Vector => this.list!.ToString(),
        RuntimeValueType.Map => this.map!.ToString(),
        _ => this.AsString()!
    };
}
