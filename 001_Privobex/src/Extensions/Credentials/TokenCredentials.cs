/*
 * Credential holding one encrypted token, such as an API key; its description never shows the
 * value.
 */
using System.ComponentModel;
using System.Security;
using Privobex.Documentation;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.Extensions.Credentials;

[DisplayName("API Key/Token")]
[Description("A string-based token such as an API Key.")]
public sealed class TokenCredentials : Extensibility.Credentials.SecureCredentials
{
    [Persistent(Encrypted = true)]
    [FieldEditMode(Web.FieldEditMode.Password)]
    [DisplayName("API Key/Token")]
    public SecureString? Token { get; set; }
    /// <summary>
    /// Returns fixed text, so the token never reaches display output.
    /// </summary>
    public override RichDescription GetDescription() => new("(secret)");
}
