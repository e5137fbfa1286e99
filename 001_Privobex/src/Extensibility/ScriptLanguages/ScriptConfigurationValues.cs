/*
 * Plain bag of settable strings for one configuration entry, collected in ScriptInfo.ConfigValues;
 * every property starts as null.
 */
#nullable enable

namespace Privobex.Extensibility.ScriptLanguages;

public sealed class ScriptConfigurationValues
{
    public ScriptConfigurationValues() { }

    public string? ConfigType { get; set; }
    public string? ConfigKey { get; set; }
    public string? DesiredValue { get; set; }
    public string? CurrentValue { get; set; }
    public string? ValueDrifted { get; set; }
}
