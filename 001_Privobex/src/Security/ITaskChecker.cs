/*
 * Declares checks of a directory user against one scoped task, which yield an int, and against
 * whether any task is allowed.
 */
using Privobex.Extensibility.UserDirectories;

namespace Privobex.Security;

#nullable enable
public interface ITaskChecker
{
    int FindPrivilege(IUserDirectoryUser user, in ScopedTask scopedTask);
    bool CanPerformAnyTask(IUserDirectoryUser user);
}
