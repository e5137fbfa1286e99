namespace Privobex.Agents;

/// <summary>
/// A process to start on an agent.
/// </summary>
public sealed class RemoteProcessStartInfo
{
    public string FileName { get; set; } = string.Empty;
    public string? Arguments { get; set; }
    public string? WorkingDirectory { get; set; }
    public Dictionary<string, string> EnvironmentVariables { get; } = new(StringComparer.OrdinalIgnoreCase);
}
