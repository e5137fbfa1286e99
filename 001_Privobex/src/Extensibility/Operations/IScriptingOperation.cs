using Privobex.Extensibility.ScriptLanguages;

#nullable enable

namespace Privobex.Extensibility.Operations;

/// <summary>
/// Defines a scripting operation.
/// </summary>
public interface IScriptingOperation
{
    /// <summary>
    /// Gets the script language.
    /// </summary>
    ScriptLanguageInfo? ScriptLanguage { get; }
    /// <summary>
    /// Gets or sets the script to use.
    /// </summary>
    string? ScriptName { get; set; }
    /// <summary>
    /// Gets or sets the arguments for the script.
    /// </summary>
    string? Arguments { get; set; }
    /// <summary>
    /// Gets or sets the input variables to the script.
    /// </summary>
    IReadOnlyDictionary<string, ExecutionEngine.RuntimeValue>? InputVariables { get; set; }
    /// <summary>
    /// Gets or sets the environment variables to the script.
    /// </summary>
    IReadOnlyDictionary<string, string?>? EnvironmentVariables { get; set; }
    /// <summary>
    /// Gets or sets the output variables from the script.
    /// </summary>
    IEnumerable<string>? OutputVariables { get; set; }

    /// <summary>
    /// Gets or sets the parameters for the script.
    /// </summary>
    IReadOnlyDictionary<string, ExecutionEngine.RuntimeValue>? Parameters { get; set; }
}
