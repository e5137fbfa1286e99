/*
 * Lets credential types expose a user name and password and turn them into
 * UsernamePasswordCredentials through a default method.
 */
using System.Security;

namespace Privobex.Extensions.Credentials;

internal interface IUsernamePassword
{
    string? UserName { get; }
    SecureString? Password { get; }

    public UsernamePasswordCredentials? ToUsernamePassword()
    {
        // A null or empty user name gives null, even when a password is set.
        if (!string.IsNullOrEmpty(this.UserName))
        {
            return new UsernamePasswordCredentials
            {
                UserName = this.UserName,
                Password = this.Password
            };
        }

        return null;
    }
}
