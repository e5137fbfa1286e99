namespace Privobex.Extensibility.Configurations;

/// <summary>
/// The equality status of a persisted configuration compared to another.
/// </summary>
public enum ConfigurationStatus
{
    /// <summary>
    /// Requested configuration could not be compared or status was otherwise undetermined.
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Requested configuration is current.
    /// </summary>
    Current = 1,

    /// <summary>
    /// Requested configuration has drifted.
    /// </summary>
    Drifted = 2,

    /// <summary>
    /// The configuration matches its ensure template.
    /// </summary>
    InEffect = 3,

    /// <summary>
    /// The configuration matches its verify template.
    /// </summary>
    Normal = 4,

    /// <summary>
    /// The configuration differs from its verify template.
    /// </summary>
    Warning = 5
}
