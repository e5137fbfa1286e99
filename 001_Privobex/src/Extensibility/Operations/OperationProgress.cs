namespace Privobex.Extensibility.Operations;

/// <summary>
/// Progress reported by a running operation.
/// </summary>
public readonly record struct OperationProgress(int? Percent, string? Message = null);
