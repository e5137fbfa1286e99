/*
 * Abstract credential type adding a user name and password; the private protected constructor
 * allows subclasses only within this assembly.
 */
using System.Security;
using Privobex.Extensibility.Credentials;

namespace Privobex.Extensibility.CIServers;

[AppliesTo(PrivobexProduct.BuildMaster)]
public abstract class CIServiceCredentials : ServiceCredentials
{
    private protected CIServiceCredentials() { }

    public virtual string? UserName { get; set; }
    public abstract SecureString? Password { get; set; }
}
