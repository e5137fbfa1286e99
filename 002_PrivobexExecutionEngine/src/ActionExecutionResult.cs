namespace Privobex.ExecutionEngine
{
    /// <summary>
    /// Describes the outcome of an action execution.
    /// </summary>
    public enum ActionExecutionResult
    {
        /// <summary>
        /// Only RecoverableError diverts execution to error handlers.
        /// </summary>
        Succeeded,
        RecoverableError,
        NonrecoverableError
    }
}
