namespace Privobex.Extensibility.RaftRepositories;

/// <summary>
/// Specifies the type of a Raft item.
/// </summary>
public enum RaftItemType
{
    /// <summary>
    /// Role configuration script.
    /// </summary>
    RoleConfigurationScript = 1,
    /// <summary>
    /// Script.
    /// </summary>
    Script = 4,
    /// <summary>
    /// Binary file.
    /// </summary>
    BinaryFile = 5,
    /// <summary>
    /// Deployment script.
    /// </summary>
    DeploymentScript = 6,
    /// <summary>
    /// Text file.
    /// </summary>
    TextFile = 7,
    /// <summary>
    /// Pipeline.
    /// </summary>
    Pipeline = 8,
    /// <summary>
    /// Job template.
    /// </summary>
    JobTemplate = 10,
    /// <summary>
    /// Build file.
    /// </summary>
    BuildFile = 11,
    /// <summary>
    /// Orchestration plan.
    /// </summary>
    OrchestrationPlan = 2,
    /// <summary>
    /// Module.
    /// </summary>
    Module = 3,
    /// <summary>
    /// Release template.
    /// </summary>
    ReleaseTemplate = 9,
    Server = 12
}
