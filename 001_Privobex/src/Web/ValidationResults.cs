namespace Privobex.Web;

/// <summary>
/// Outcome of a validation: whether it succeeded, with an optional message.
/// </summary>
public sealed class ValidationResults(bool isValid, string? message = null)
{
    public bool IsValid { get; } = isValid;
    public string? Message { get; } = message;

    public static implicit operator ValidationResults(bool isValid) => new(isValid);
    public override string ToString() => this.Message ?? (this.IsValid ? "Valid" : "Invalid");
}
