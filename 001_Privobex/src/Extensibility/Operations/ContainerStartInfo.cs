namespace Privobex.Extensibility.Operations;

/// <summary>
/// A command to run in a new container of an image.
/// </summary>
public sealed class ContainerStartInfo
{
    public string Image { get; set; } = string.Empty;
    public string? Arguments { get; set; }
}
