#nullable enable

namespace Privobex.Extensibility.DatabaseConnections;

/// <summary>
/// Contains information to uniquely identify a change script.
/// </summary>
public sealed class ChangeScriptId
{
    /// <summary>
    /// Each constructor sets only the identifiers it receives. The others stay null.
    /// </summary>
    public ChangeScriptId(int scriptId, Guid guid)
    {
        this.ScriptId = scriptId;
        this.Guid = guid;
    }
    public ChangeScriptId(int scriptId, long legacyReleaseSequence)
    {
        this.ScriptId = scriptId;
        this.LegacyReleaseSequence = legacyReleaseSequence;
    }
    public ChangeScriptId(int scriptId, long legacyReleaseSequence, Guid guid)
    {
        this.ScriptId = scriptId;
        this.LegacyReleaseSequence = legacyReleaseSequence;
        this.Guid = guid;
    }

    /// <summary>
    /// Gets the script ID.
    /// </summary>
    public int ScriptId { get; }
    /// <summary>
    /// Gets the legacy release sequence, which is UTC timestamp in the format yyyyMMddHHmmss.
    /// </summary>
    public long? LegacyReleaseSequence { get; }
    /// <summary>
    /// Gets the change script GUID, if the version of the change scripter is at least 2.
    /// </summary>
    public Guid? Guid { get; }

    public override string ToString()
    {
        // Prefers the GUID and falls back to ScriptId, ignoring LegacyReleaseSequence. Two IDs
        // with the same ScriptId and no GUID therefore print identically.
        return this.Guid?.ToString() ?? this.ScriptId.ToString();
    }
}
