/*
 * Stores a private-key credential with an optional user name, an encrypted private key and
 * passphrase, and an unencrypted public key. It builds a readable summary that states whether a
 * passphrase exists and shows the user and a public key fingerprint.
 */
using System.ComponentModel;
using System.Security;
using System.Security.Cryptography;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Editors;

namespace Privobex.Extensions.Credentials;

[ScriptAlias("PrivateKey")]
[DisplayName("Private Key")]
[Description("Credentials that represent a private key with an optional username and passphrase.")]
[CustomEditor(typeof(PrivateKeyCredentialsEditor))]
[PersistFrom("Privobex.BuildMaster.Extensibility.Credentials.PrivateKeyCredentials,BuildMasterCore")]
[PersistFrom("Privobex.Extensibility.Credentials.PrivateKeyCredentials,Privobex.SDK")]
public sealed class PrivateKeyCredentials : SecureCredentials
{
    [Persistent]
    public string? UserName { get; set; }

    [Persistent(Encrypted = true)]
    public byte[]? PrivateKey { get; set; }

    [Persistent(Encrypted = true)]
    public SecureString? Passphrase { get; set; }

    [Persistent]
    public byte[]? PublicKey { get; set; }
    public override RichDescription GetDescription()
    {
        var description = new RichDescription("Private key");

        // Only the passphrase's length is checked, so the summary shows that one exists but never
        // its content.
        if (this.Passphrase?.Length > 0)
            description.AppendContent(" with passphrase");

        // Only null is skipped, so an empty user name still adds ", user: ".
        if (this.UserName != null)
            description.AppendContent(", user: ", new Hilite(this.UserName));

        // Skipped when the public key is null or empty.
        if (this.PublicKey is { Length: > 0 })
        {
            try
            {
                using var md5 = MD5.Create();
                // BitConverter gives uppercase pairs such as "AB-CD-..."; lowercasing them and
                // replacing dashes gives "ab:cd:...", which is 16 pairs for the 16-byte MD5
                // digest.
                var fingerprint = BitConverter.ToString(md5.ComputeHash(this.PublicKey)).ToLower().Replace('-', ':');
                description.AppendContent(", public key fingerprint: ", fingerprint);
            }
            catch
            {
                // Any failure adds this note instead of throwing, so a description is still
                // returned.
                description.AppendContent(", error generating fingerprint");
            }
        }

        return description;
    }
}
