using Privobex.Diagnostics;

namespace Privobex.Extensibility.Operations;

/// <summary>
/// Writes configuration files for deployment.
/// </summary>
[AppliesTo(PrivobexProduct.BuildMaster)]
public interface IConfigurationFileDeployer
{
    /// <summary>
    /// Writes the specified configuration file instance.
    /// </summary>
    /// <param name="writer">Writer to output the file contents to.</param>
    /// <param name="configurationFileName">Name of the configuration file.</param>
    /// <param name="instanceName">Name of the configuration file instance.</param>
    /// <param name="log">Log to write messages to.</param>
    /// <returns>True if the file was written; otherwise, false.</returns>
    Task<bool> WriteAsync(TextWriter writer, string configurationFileName, string instanceName, ILogSink log);
}
