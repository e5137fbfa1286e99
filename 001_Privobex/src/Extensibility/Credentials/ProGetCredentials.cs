/*
 * Holds a server URL, an optional user name and a password for a server connection, and builds a
 * display description from them. The description names the user only when one is set.
 */
using System;
using System.ComponentModel;
using System.Security;
using Privobex.Documentation;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.Extensibility.Credentials;

[Browsable(false)]
[EditorBrowsable(EditorBrowsableState.Never)]
[Obsolete("Use PrivobexProductCredentials instead.")]
[ScriptAlias("ProGet")]
[DisplayName("ProGet")]
[Description("Credentials that represent a connection to a ProGet server.")]
[PersistFrom("Privobex.Otter.Extensions.Credentials.ProGetCredentials,OtterCore")]
[PersistFrom("Privobex.BuildMaster.Extensibility.Credentials.ProGetCredentials,BuildMasterCore")]
public sealed class ProGetCredentials : ResourceCredentials
{
    [Persistent]
    [DisplayName("ProGet server URL")]
    [Description("The URL of the ProGet server to connect to, e.g. 'http://proget-server:81'.")]
    public string? Url { get; set; }

    [Persistent]
    [DisplayName("ProGet user name")]
    [Description("If the feed requires authentication, this user name will be used.")]
    public string? UserName { get; set; }

    /// <summary>
    /// The password is marked Encrypted and uses the password edit mode; the URL and user name use
    /// neither.
    /// </summary>
    [Persistent(Encrypted = true)]
    [DisplayName("ProGet password")]
    [Description("If the feed requires authentication, this password will be used.")]
    [FieldEditMode(FieldEditMode.Password)]
    public SecureString? Password { get; set; }

    public override RichDescription GetDescription()
    {
        if (string.IsNullOrWhiteSpace(this.UserName))
        {
            return new RichDescription(new Hilite(this.Url));
        }
        else
        {
            return new RichDescription(new Hilite(this.UserName), " on ", new Hilite(this.Url));
        }
    }
}
