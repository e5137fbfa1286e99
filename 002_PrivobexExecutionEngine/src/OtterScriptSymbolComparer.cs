namespace Privobex.ExecutionEngine;

/// <summary>
/// Compares script symbols such as argument names and aliases, which ignore case.
/// </summary>
public sealed class OtterScriptSymbolComparer : IEqualityComparer<string>
{
    public static OtterScriptSymbolComparer Instance { get; } = new();

    private OtterScriptSymbolComparer() { }

    public bool Equals(string? x, string? y) => string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
    public int GetHashCode(string obj) => StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
}
