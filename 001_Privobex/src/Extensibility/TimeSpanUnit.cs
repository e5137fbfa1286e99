namespace Privobex.Extensibility;

/// <summary>
/// Specifies the unit for supported times spans in task properties.
/// </summary>
public enum TimeSpanUnit
{
    /// <summary>
    /// Seconds.
    /// </summary>
    Seconds,
    /// <summary>
    /// Minutes.
    /// </summary>
    Minutes
}
