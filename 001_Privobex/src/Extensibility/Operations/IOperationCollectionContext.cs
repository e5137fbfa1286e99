using Privobex.Extensibility.Agents;

namespace Privobex.Extensibility.Operations;

/// <summary>
/// What the host gives an operation that collects configuration from a server.
/// </summary>
public interface IOperationCollectionContext
{
    /// <summary>Gets the agent of the server the configuration is collected from.</summary>
    Agent Agent { get; }
    /// <summary>Gets the resolved working directory on the server.</summary>
    string WorkingDirectory { get; }
    /// <summary>Gets whether to simulate execution.</summary>
    bool Simulation { get; }
    CancellationToken CancellationToken { get; }
}
