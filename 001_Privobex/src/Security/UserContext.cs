using System;
using System.Threading;
using Privobex.Serialization;

namespace Privobex.Security
{
    /// <summary>
    /// Represents the identity of the current user.
    /// </summary>
    public sealed class UserContext
    {
        private static Lazy<TaskCheckerInstance> currentTaskCheckerLazy;
        private static readonly Timer taskCheckerInvalidateTimer;

        private readonly Extensibility.UserDirectories.IUserDirectoryUser currentUser;

        static UserContext()
        {
            InvalidateCache();
            // This is a one-shot timer, so each callback must re-arm it through Change.
            taskCheckerInvalidateTimer = new Timer(AutoInvalidateTaskChecker, null, new TimeSpan(0, 5, 0), Timeout.InfiniteTimeSpan);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="UserContext"/> class to iexecuted a task for a custom user.
        /// </summary>
        /// <param name="user">User to execute the task for</param>
        public UserContext(Extensibility.UserDirectories.IUserDirectoryUser user)
        {
            // A null user is allowed. UserInfo then falls back to the SDK's current user on every
            // read.
            this.currentUser = user;
        }

        /// <summary>
        /// Gets whether the user is has been authenticated.
        /// </summary>
        public bool IsAvailable => this.UserInfo != null;

        /// <summary>
        /// Gets the current user.
        /// </summary>
        public Extensibility.UserDirectories.IUserDirectoryUser UserInfo => this.currentUser ?? SDK.Current?.GetCurrentUser();

        /// <summary>
        /// Gets the user directory the host configures as current: directory 0.
        /// </summary>
        public Extensibility.UserDirectories.UserDirectory CurrentUserDirectory => SDK.Current.CreateUserDirectory(0);

        /// <summary>
        /// Gets the current task checker for the UserContext.
        /// </summary>
        public static ITaskChecker CurrentTaskChecker => currentTaskCheckerLazy?.Value.TaskChecker;
        /// <summary>
        /// Gets the current user context if one is available.
        /// </summary>
        public static UserContext Current => new UserContext(SDK.Current?.GetCurrentUser());

        /// <summary>
        /// Validates that the current user has the privileges to execute the specified task.
        /// </summary>
        /// <param name="task">Task to validate.</param>
        /// <exception cref="SecuredTaskDeniedException">Operation was denied.</exception>
        public void ValidatePrivileges(in ScopedTask task)
        {
            // Denial here carries no user name, because either no user or no checker is available.
            if (this.UserInfo == null || CurrentTaskChecker == null)
                throw new SecuredTaskDeniedException(task.Task, null);

            int privId = CurrentTaskChecker.FindPrivilege(this.UserInfo, task);

            // Only positive privilege ids grant access. Zero and negative ids are denials, and the
            // id is carried in the exception.
            if (privId <= 0)
                throw new SecuredTaskDeniedException(task.Task, UserInfo?.Name, privId);
        }
        /// <summary>
        /// Check to see if the user can perform the specified task.
        /// </summary>
        /// <param name="task">Task name.</param>
        /// <returns>True if the user can execute the action; otherwise false.</returns>
        public bool CanPerformTask(in ScopedTask task)
        {
            // When the checker is null, the lifted comparison null > 0 is false, so the result is
            // false.
            return this.UserInfo != null && CurrentTaskChecker?.FindPrivilege(this.UserInfo, task) > 0;
        }
        /// <summary>
        /// Checks to see if the UserContext can perform any secured task.
        /// </summary>
        /// <returns>True if the UserContext can perform any secured task; otherwise False.</returns>
        public bool CanPerformAnyTask() => this.UserInfo != null && (CurrentTaskChecker?.CanPerformAnyTask(this.UserInfo) ?? false);
        /// <summary>
        /// Invalidate the cached Task Checker.
        /// </summary>
        public static void InvalidateCache()
        {
            // only invalidate if it has been created; otherwise this trigger initialization of a static method that would rely on initialization of this.UserInfo, and create a recursive loop deadlock
            if (currentTaskCheckerLazy == null || currentTaskCheckerLazy.IsValueCreated)
            {
                // The factory runs on first read, not here, so the SDK is only asked for a checker
                // when one is needed. Created is stamped at that moment, which the expiry check
                // measures from. A failed read is not cached, so the next read tries again.
                currentTaskCheckerLazy = new Lazy<TaskCheckerInstance>(
                    () => new TaskCheckerInstance(SDK.Current.GetCurrentTaskChecker(), DateTime.UtcNow),
                    LazyThreadSafetyMode.PublicationOnly
                );
            }
        }
        private static void AutoInvalidateTaskChecker(object state)
        {
            var retryTime = new TimeSpan(0, 5, 0);
            try
            {
                TimeSpan expiration = SDK.Current?.TaskCheckerExpiration ?? new TimeSpan(0, 5, 0);
                // Expirations below 1 minute are raised to 1 minute, which also bounds how often
                // the timer fires.
                if (expiration < new TimeSpan(0, 1, 0)) expiration = new TimeSpan(0, 1, 0);

                // Copy the field to a local so that a concurrent InvalidateCache swap cannot
                // change which instance is tested between the IsValueCreated check and reading
                // Created.
                var lazy = currentTaskCheckerLazy;
                if (lazy != null && lazy.IsValueCreated)
                {
                    DateTime now = DateTime.UtcNow;
                    // A checker that was never created is left alone, since it has no age to
                    // expire.
                    if ((now.Subtract(lazy.Value.Created) > expiration))
                    {
                        InvalidateCache();
                    }
                }
                // The next run is the expiration or 5 minutes, whichever is shorter, and never
                // under 1 minute. For example, a 2-minute expiration gives a 2-minute retry. If
                // anything throws, the retry stays at 5 minutes.
                if (expiration < new TimeSpan(0, 5, 0)) retryTime = expiration;
            }
            catch { }

            // set task checker intialization for 5 minutes from now, or less
            taskCheckerInvalidateTimer.Change(retryTime, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Created is UTC and is set when the checker is fetched.
        /// </summary>
        private sealed record TaskCheckerInstance(ITaskChecker TaskChecker, DateTime Created) { }
    }
}
