using System;

namespace Privobex.ExecutionEngine
{
    /// <summary>
    /// Thrown inside the executer when an action reports a recoverable error, so the engine can
    /// unwind to a handler.
    /// </summary>
    public sealed class ActionFailureException : Exception
    {
        public ActionFailureException()
        {
        }
    }
}
