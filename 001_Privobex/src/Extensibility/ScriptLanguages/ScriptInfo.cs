using Privobex.Documentation;

#nullable enable

namespace Privobex.Extensibility.ScriptLanguages;

/// <summary>
/// Contains information about a specific script.
/// </summary>
public class ScriptInfo
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ScriptInfo"/> class.
    /// </summary>
    /// <param name="parameters">Optional: Script parameters</param>
    /// <param name="summary">Optional: Description or summary of the script</param>
    /// <param name="loadWarnings">Optional: Warnings when loading the script</param>
    public ScriptInfo(IEnumerable<ScriptParameterInfo>? parameters = null, string? summary = null, IEnumerable<string>? loadWarnings = null, string? defaultArgumentsFormat = null, IEnumerable<ScriptConfigurationValues>? configVariables = null, string? ahExecModeVariable = null)
    {
        // ToList copies the sequence, so later changes to the caller's collection do not show
        // through. A null argument becomes an empty array.
        var localParameters = parameters?.ToList().AsReadOnly();
        this.Parameters = localParameters ?? (IReadOnlyList<ScriptParameterInfo>)Array.Empty<ScriptParameterInfo>();
        // Null summary and null arguments format become empty strings, so readers need no null
        // checks.
        this.Summary = summary ?? string.Empty;
        var localLoadWarnings = loadWarnings?.ToList().AsReadOnly();
        this.LoadWarnings = localLoadWarnings ?? (IReadOnlyList<string>)Array.Empty<string>();
        this.DefaultArgumentsFormat = defaultArgumentsFormat ?? string.Empty;
        this.ConfigValues = configVariables?.ToList().AsReadOnly() ?? (IReadOnlyList<ScriptConfigurationValues>)Array.Empty<ScriptConfigurationValues>();
        this.ExecModeVariable = AH.NullIf(ahExecModeVariable, string.Empty);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ScriptInfo"/> class.
    /// </summary>
    /// <param name="loadError">Error that prevented loading the script</param>
    public ScriptInfo(Exception loadError)
        : this(null, null, null, null)
    {
        // A load-error instance still has empty, non-null Parameters, LoadWarnings and
        // ConfigValues.
        this.LoadError = loadError;
    }

    /// <summary>
    /// Gets the logical filename of the script.
    /// </summary>
    public string FileName { get; internal set; }

    /// <summary>
    /// Gets the language of the script.
    /// </summary>
    public ScriptLanguageInfo? Language { get; internal set; }

    /// <summary>
    /// Gets the description or summary of the script.
    /// </summary>
    public string Summary { get; }

    /// <summary>
    /// Gets an exception that prevented the script from loading.
    /// </summary>
    public Exception? LoadError { get; }

    /// <summary>
    /// Gets any warnings produced while loading the script.
    /// </summary>
    public IReadOnlyList<string> LoadWarnings { get; }

    /// <summary>
    /// Gets the parameters of the script.
    /// </summary>
    public IReadOnlyList<ScriptParameterInfo> Parameters { get; }

    public string DefaultArgumentsFormat { get; }
    public IReadOnlyList<ScriptConfigurationValues> ConfigValues { get; }
    public string? ExecModeVariable { get; }

    public RichDescription GetCommandLineInstructions(string? arguments)
    {
        // The "!= true" comparison treats a null Language the same as a language that takes no
        // arguments. Both give an empty description.
        if (arguments == null || this.Language?.ParameterUsage.HasFlag(ScriptParameterUsage.Arguments) != true)
            return new RichDescription();

        // Language is non-null here because the check above returned otherwise.
        return this.Language.GetCommandLineInstructions(this, arguments);
    }
}
