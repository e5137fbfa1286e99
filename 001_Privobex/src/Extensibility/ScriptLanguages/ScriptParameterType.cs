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
