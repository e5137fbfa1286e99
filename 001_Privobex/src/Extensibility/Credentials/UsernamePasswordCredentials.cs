/*
 * Holds a user name and password as a legacy resource credential and converts to
 * Privobex.Extensions.Credentials.UsernamePasswordCredentials. ResourceCredentials also builds
 * instances of it from that newer type when a lookup under the UsernamePassword alias finds no
 * stored record.
 */
using System;
using System.ComponentModel;
using System.Security;
using Privobex.Documentation;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.Extensibility.Credentials;

/// <summary>
/// Legacy Resource credentials that represent a username and password.
/// </summary>
[Obsolete("This is a ResourceCredential and is only used for a shim; replace with Privobex.Extensions.Credentials.UsernamePasswordCredentials")]
[ScriptAlias("UsernamePassword")]
[DisplayName("Username & Password (Legacy)")]
[Description("Legacy Resource credentials that represent a username and password.")]
[PersistFrom("Privobex.BuildMaster.Extensibility.Credentials.UsernamePasswordCredentials,BuildMasterCore")]
public sealed class UsernamePasswordCredentials : ResourceCredentials, IEquatable<UsernamePasswordCredentials>
{
    [Persistent]
    [DisplayName("User name")]
    [Description("For use with Windows, the username should be fully-qualified either with the NETBIOS name (i.e. DOMAIN\\user) or FQDN (i.e. user@domain).")]
    public string? UserName { get; set; }

    [Persistent(Encrypted = true)]
    [FieldEditMode(FieldEditMode.Password)]
    public SecureString? Password { get; set; }

    /// <summary>
    /// The description shows the user name only, never the password.
    /// </summary>
    public override RichDescription GetDescription() => new(this.UserName);

    [Obsolete("This will be removed in a future version. Do not use.", true)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool Equals(UsernamePasswordCredentials other) => ReferenceEquals(this, other);

    public override SecureCredentials ToSecureCredentials()
    {
        // Only the user name and password are copied; EnvironmentId and ApplicationId are not
        // carried to the new object.
        return new Extensions.Credentials.UsernamePasswordCredentials
        {
            UserName = this.UserName,
            Password = this.Password
        };
    }
}
