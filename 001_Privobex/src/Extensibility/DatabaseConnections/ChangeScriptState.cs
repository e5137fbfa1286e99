using System.Diagnostics.CodeAnalysis;
using System.Collections.ObjectModel;

#nullable enable

namespace Privobex.Extensibility.DatabaseConnections;

/// <summary>
/// A snapshot of the state of a database as it relates to change scripts.
/// </summary>
public sealed class ChangeScriptState
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ChangeScriptState"/> class.
    /// </summary>
    /// <param name="initialized">Whether the ChangeScript table exists or is proper.</param>
    public ChangeScriptState(bool initialized) : this(initialized, 0, null)
    {

    }
    /// <summary>
    /// Initializes a new instance of the <see cref="ChangeScriptState"/> class.
    /// </summary>
    /// <param name="initialized">Whether the ChangeScript table exists or is proper.</param>
    public ChangeScriptState(bool initialized, int version) : this(initialized, version, null)
    {

    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ChangeScriptState"/> class.
    /// </summary>
    /// <param name="version">Version of the ChangeScripter.</param>
    /// <param name="scripts">Previously executed scripts.</param>
    public ChangeScriptState(int version, IEnumerable<ChangeScriptExecutionRecord> scripts) : this(true, version, scripts) { }

    /// <param name="initialized">Whether the ChangeScript table exists or is proper.</param>
    /// <param name="version">Version of the ChangeScripter.</param>
    private ChangeScriptState(bool initialized, int version, [AllowNull] IEnumerable<ChangeScriptExecutionRecord> scripts)
    {
        // The one-argument constructor gives version 0, and the public version/scripts constructor
        // always marks the state as initialized.
        this.IsInitialized = initialized;
        this.ChangeScripterVersion = version;
        // The scripts are copied into a new list, so later changes to the caller's sequence are
        // not visible. A null sequence becomes an empty collection, so Scripts is never null.
        this.Scripts = (scripts ?? []).ToList().AsReadOnly();
    }

    /// <summary>
    /// Gets a value indicating whether the ChangeScript table exists or is proper.
    /// </summary>
    public bool IsInitialized { get; }
    /// <summary>
    /// Gets the version of the ChangeScripter.
    /// </summary>
    public int ChangeScripterVersion { get; }
    /// <summary>
    /// Gets a read-only collection of previously executed scripts.
    /// </summary>
    public ReadOnlyCollection<ChangeScriptExecutionRecord> Scripts { get; }
}
