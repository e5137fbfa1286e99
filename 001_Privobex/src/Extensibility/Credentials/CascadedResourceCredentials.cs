using Privobex.Serialization;

namespace Privobex.Extensibility.Credentials;

/// <summary>
/// Legacy resource credentials that take the values they leave empty from parent credentials of
/// the same type.
/// </summary>
public abstract class CascadedResourceCredentials : ResourceCredentials
{
    [Persistent]
    public string? ParentCredentialName { get; set; }
}
