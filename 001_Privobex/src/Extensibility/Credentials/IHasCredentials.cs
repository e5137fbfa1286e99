namespace Privobex.Extensibility.Credentials;

/// <summary>
/// An object, such as an operation, that names legacy resource credentials whose values fill its
/// properties of the same names.
/// </summary>
public interface IHasCredentials
{
    string? CredentialName { get; set; }
}

/// <summary>
/// An object that names legacy resource credentials of a known type.
/// </summary>
public interface IHasCredentials<TCredentials> : IHasCredentials where TCredentials : ResourceCredentials
{
}
