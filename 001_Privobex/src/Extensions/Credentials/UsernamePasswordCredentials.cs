/*
 * Credential with a persisted user name and an encrypted password. It implements IUsernamePassword
 * with its own properties, so the default conversion builds a new instance with the same pair, or
 * null if the user name is empty.
 */
using System.ComponentModel;
using System.Security;
using Privobex.Documentation;
using Privobex.Extensibility.Credentials;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.Extensions.Credentials;

[DisplayName("Username & Password")]
[Description("A username and password combination")]
public sealed class UsernamePasswordCredentials : Extensibility.Credentials.SecureCredentials, IUsernamePassword
{
    [Persistent]
    [Description("For use with Windows, the username should be fully-qualified either with the NETBIOS name (i.e. DOMAIN\\user) or FQDN (i.e. user@domain).")]
    [DisplayName("User name")]
    public string? UserName { get; set; }
    [Persistent(Encrypted = true)]
    [FieldEditMode(Web.FieldEditMode.Password)]
    public SecureString? Password { get; set; }
    /// <summary>
    /// The description shows only the user name, which may be null; the password never appears.
    /// </summary>
    public override RichDescription GetDescription() => new(this.UserName);
}
