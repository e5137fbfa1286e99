namespace Privobex.Extensibility.SecureResources;

/// <summary>Context object used to resolve credentials and secure resources.</summary>
public interface IResourceResolutionContext
{
    /// <summary>Gets the application ID of the current execution.</summary>
    int? ApplicationId { get; }
}
