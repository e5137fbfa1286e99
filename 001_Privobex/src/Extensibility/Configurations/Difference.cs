namespace Privobex.Extensibility.Configurations;

/// <summary>
/// A property whose desired value differs from the value found on the server.
/// </summary>
public sealed record Difference(string Name, object? DesiredValue, object? ActualValue)
{
    public override string ToString() => $"{this.Name}: expected \"{this.DesiredValue}\", actual \"{this.ActualValue}\"";
}
