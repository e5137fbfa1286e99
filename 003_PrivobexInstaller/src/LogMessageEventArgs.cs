using System;

namespace Privobex.Installer
{
    /// <summary>
    /// Contains arguments used when messages are logged.
    /// </summary>
    internal sealed class LogMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogMessageEventArgs"/> class.
        /// </summary>
        /// <param name="level">Log level.</param>
        /// <param name="message">Log message.</param>
        public LogMessageEventArgs(LogLevel level, string message)
        {
            // A plain immutable carrier, filled once here and read by every log listener.
            this.Level = level;
            this.Message = message;
        }

        /// <summary>
        /// Gets the log level.
        /// </summary>
        public LogLevel Level { get; }
        /// <summary>
        /// Gets the log message.
        /// </summary>
        public string Message { get; }
    }
}
