using Privobex.Extensibility.Agents;

namespace Privobex.Extensibility.Operations;

/// <summary>
/// What the host gives an operation it executes: the server's agent and where to work.
/// </summary>
public interface IOperationExecutionContext
{
    /// <summary>Gets the agent of the server the operation runs against.</summary>
    Agent Agent { get; }
    /// <summary>Gets the resolved working directory on the server.</summary>
    string WorkingDirectory { get; }
    /// <summary>Gets whether to simulate execution.</summary>
    bool Simulation { get; }
    CancellationToken CancellationToken { get; }
}
