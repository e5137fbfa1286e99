#nullable enable
namespace Privobex.Extensibility.Configurations;

/// <summary>
/// Represents the result of a configuration comparison.
/// </summary>
public sealed class ComparisonResult
{
    /// <summary>
    /// Gets the one and only instance representing identical configurations.
    /// </summary>
    public static ComparisonResult Identical { get; } = new ComparisonResult([]);

    /// <summary>
    /// Creates a new instance of the <see cref="ComparisonResult" /> class.
    /// </summary>
    /// <param name="differences">Collection of differences.</param>
    public ComparisonResult(IEnumerable<Difference> differences)
    {
        // A null sequence is rejected, while an empty one is allowed and compares as equal.
        ArgumentNullException.ThrowIfNull(differences);
        // The differences are copied, so later changes to the caller's collection do not alter
        // this result or AreEqual.
        this.Differences = new List<Difference>(differences).AsReadOnly();
    }

    /// <summary>
    /// Gets a value indicating whether the configurations compared as equal.
    /// </summary>
    public bool AreEqual => this.Differences.Count == 0;
    /// <summary>
    /// Gets a read-only collection of differences.
    /// </summary>
    public IReadOnlyList<Difference> Differences { get; }
}
