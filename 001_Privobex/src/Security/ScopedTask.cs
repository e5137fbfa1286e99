namespace Privobex.Security;

/// <summary>
/// A secured task in the scope of an application and environment, either of which may be null.
/// </summary>
public readonly record struct ScopedTask(SecuredTask Task, int? ApplicationId = null, int? EnvironmentId = null);
