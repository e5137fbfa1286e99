/*
 * Holds the outcome of a configuration test as a list of error messages. Success is the default
 * value with no errors, and ToString joins the messages one per line.
 */
namespace Privobex.Extensibility;

public readonly struct ConfigurationTestResult
{
    private readonly string[] errors;

    private ConfigurationTestResult(string[]? errors) => this.errors = errors;

    public static ConfigurationTestResult Failure(string errorMessage) => new([errorMessage ?? string.Empty]);

    public static ConfigurationTestResult Failure(IEnumerable<string> errorMessages)
    {
        ArgumentNullException.ThrowIfNull(errorMessages);
        // A null message is stored as an empty string, so each entry in the array is non-null.
        return new ConfigurationTestResult([.. errorMessages.Select(static m => m ?? string.Empty)]);
    }

    public static ConfigurationTestResult Failure(params string[] errorMessages) => Failure(errorMessages.AsEnumerable());

    public override string ToString()
    {
        // Success has a null array, so both a null list and an empty list yield an empty string.
        if (this.errors is null || this.errors.Length == 0)
            return string.Empty;

        return string.Join(Environment.NewLine, this.errors);
    }

    /// <summary>
    /// This is never assigned, so it is the default struct with a null error array.
    /// </summary>
    public static readonly ConfigurationTestResult Success;
}
