namespace Privobex.Security;

/// <summary>
/// Thrown when a user may not perform a secured task.
/// </summary>
public sealed class SecuredTaskDeniedException(SecuredTask task, string? userName, int? privilegeId = null)
    : Exception(userName == null ? $"The {task} task was denied." : $"User {userName} may not perform the {task} task.")
{
    public SecuredTask Task { get; } = task;
    public string? UserName { get; } = userName;
    public int? PrivilegeId { get; } = privilegeId;
}
