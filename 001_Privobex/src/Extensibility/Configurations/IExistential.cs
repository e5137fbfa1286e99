namespace Privobex.Extensibility.Configurations;

/// <summary>
/// Interface that allows a persisted configuration to determine a target's existence.
/// </summary>
#pragma warning disable CS0419 // Ambiguous reference in cref attribute
public interface IExistential
{
    /// <summary>
    /// Whether a <see cref="IPersistedConfiguration"/> should exist or not.
    /// </summary>
    bool Exists { get; }
}
