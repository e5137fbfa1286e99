namespace Privobex.Extensibility.ScriptLanguages;

/// <summary>
/// Specifies how a variable will be used in a script.
/// </summary>
[Flags]
public enum ScriptParameterUsage
{
    /// <summary>
    /// Config property, default inline arg, etc.
    /// </summary>
    Default = 0x00,
    /// <summary>
    /// Input variable.
    /// </summary>
    InputVariable = 0x01,
    /// <summary>
    /// Output variable.
    /// </summary>
    OutputVariable = 0x02,
    /// <summary>
    /// Environment variable.
    /// </summary>
    EnvironmentVariable = 0x04,
    /// <summary>
    /// Named argument.
    /// </summary>
    Arguments = 0x08
}
