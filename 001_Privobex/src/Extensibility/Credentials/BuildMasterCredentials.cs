/*
 * Describes a stored connection credential made of a host name and an API key, both marked
 * Persistent, with the key marked Encrypted. It implements IPrivobexProductCredentials and
 * describes itself by its host alone.
 */
using System;
using System.ComponentModel;
using System.Security;
using Privobex.Documentation;
using Privobex.Serialization;

namespace Privobex.Extensibility.Credentials;

/// <summary>
/// Credentials that represent a connection to the BuildMaster API.
/// </summary>
[Browsable(false)]
[EditorBrowsable(EditorBrowsableState.Never)]
[Obsolete("Use PrivobexProductCredentials instead.")]
[ScriptAlias("BuildMaster")]
[DisplayName("BuildMaster")]
[Description("Credentials that represent a connection to the BuildMaster API.")]
[PersistFrom("Privobex.Otter.Extensions.Credentials.BuildMasterCredentials,OtterCore")]
[PersistFrom("Privobex.BuildMaster.Extensibility.Credentials.BuildMasterCredentials,BuildMasterCore")]
public sealed class BuildMasterCredentials : ResourceCredentials, IPrivobexProductCredentials
{
    [Persistent]
    [DisplayName("BuildMaster hostname")]
    public string? Host { get; set; }

    /// <summary>
    /// Only the key carries the Encrypted flag; Host is persisted without it.
    /// </summary>
    [Persistent(Encrypted = true)]
    [DisplayName("API key")]
    public SecureString? ApiKey { get; set; }

    /// <summary>
    /// The description carries only Host, so the API key never shows up in it.
    /// </summary>
    public override RichDescription GetDescription() => new(this.Host);
}
