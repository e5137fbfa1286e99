namespace Privobex.Extensibility.Operations;

/// <summary>
/// What is collected about an installed universal package beyond its name and version.
/// </summary>
public sealed record CollectedUniversalPackageData(string? Path, bool Cached, DateTimeOffset? Date, string? Reason, string? Tool, string? User);
