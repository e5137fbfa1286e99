using Privobex.Web;

namespace Privobex.Extensibility.ScriptLanguages;

/// <summary>
/// The parameter type.
/// </summary>
public enum ScriptParameterType
{
    /// <summary>
    /// String value.
    /// </summary>
    Text,
    /// <summary>
    /// Boolean value.
    /// </summary>
    Bool,
    /// <summary>
    /// No value; inclusion only.
    /// </summary>
    Switch,
    /// <summary>
    /// List value.
    /// </summary>
    List,
    /// <summary>
    /// Map value.
    /// </summary>
    Map
}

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
