namespace Privobex.Extensibility.Operations;

/// <summary>
/// The value of an operation's argument as written in a script, before it is evaluated.
/// </summary>
public readonly struct OperationConfigurationValue(string? value)
{
    public string? Value { get; } = value;
    public bool HasValue => this.Value != null;

    public override string ToString() => this.Value ?? string.Empty;
    public static implicit operator string?(OperationConfigurationValue value) => value.Value;
}
