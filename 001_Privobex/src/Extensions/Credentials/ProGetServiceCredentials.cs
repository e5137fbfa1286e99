/*
 * Holds connection settings for a ProGet server, using either an API key or a user name and
 * password, and maps them onto the username/password shape through IUsernamePassword. When a
 * non-blank API key is set, the user name becomes "api" and the key serves as the password. The
 * descriptions show the auth mode and the server host, validation hands the connection test to a
 * client built from these credentials, and a default instance can be looked up by a fixed global
 * name.
 */
using System.ComponentModel;
using Privobex.Documentation;
using Privobex.Extensibility.Credentials;
using Privobex.ProGet;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.Extensions.Credentials;

[DisplayName("ProGet Server")]
[Description("Connect to an instance of ProGet to access to feeds, packages, and other services.")]
public sealed class ProGetServiceCredentials : ServiceCredentials, IUsernamePassword
{
    [DisplayName("API Key")]
    [Description("When API Key is set, the User name and Password will be ignored")]
    [FieldEditMode(Web.FieldEditMode.Password)]
    [Persistent(Encrypted = true)]
    public string? APIKey { get; set; }
    [DisplayName("User name")]
    [PlaceholderText("use api key")]
    [Persistent]
    public string? UserName { get; set; }
    [DisplayName("Password")]
    [PlaceholderText("use api key")]
    [FieldEditMode(Web.FieldEditMode.Password)]
    [Persistent(Encrypted = true)]
    public string? Password { get; set; }

    /// <summary>
    /// A whitespace-only key counts as unset, so the stored user name is used.
    /// </summary>
    string? IUsernamePassword.UserName => string.IsNullOrWhiteSpace(this.APIKey) ? this.UserName : "api";
    /// <summary>
    /// Uses APIKey unless it is blank, the same test as the user name.
    /// </summary>
    System.Security.SecureString? IUsernamePassword.Password => AH.CreateSecureString(string.IsNullOrWhiteSpace(this.APIKey) ? this.Password : this.APIKey);

    public override RichDescription GetCredentialDescription()
    {
        // Reports "(api key)" when a key is set or the stored user name is literally "api";
        // otherwise it shows the user name, or "(anonymous)" when the name is blank.
        return string.IsNullOrWhiteSpace(this.APIKey) && this.UserName != "api"
            ? !string.IsNullOrWhiteSpace(this.UserName) ? new RichDescription(this.UserName) : new RichDescription("(anonymous)")
            : new RichDescription("(api key)");
    }

    public override RichDescription GetServiceDescription()
    {
        // Falls back to "unknown" when no host name can be taken from the service URL.
        if (!this.TryGetServiceUrlHostName(out var hostName))
            hostName = "unknown";

        return new RichDescription("ProGet (", new Hilite(hostName), ")");
    }

    public override async ValueTask<ValidationResults> ValidateAsync(CancellationToken cancellationToken = default)
    {
        var client = new LilProGetClient(this);

        return await client.ValidateConnectionAsync(this, cancellationToken).ConfigureAwait(false);
    }

    public static ProGetServiceCredentials? TryCreateDefault()
    {
        // Looks up credentials named global::ProGet with no resolution context; gives null when
        // none are found or they are of another type.
        return SecureCredentials.TryCreate("global::ProGet", CredentialResolutionContext.None) as ProGetServiceCredentials;
    }
}
