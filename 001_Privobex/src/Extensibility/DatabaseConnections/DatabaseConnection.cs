using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Serialization;

#nullable enable

namespace Privobex.Extensibility.DatabaseConnections;

/// <summary>
/// Connects to a database, typically to report a deployment.
/// </summary>
[SlimSerializable]
[AppliesTo(PrivobexProduct.BuildMaster)]
public abstract class DatabaseConnection : ILogger, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Occurs when a database connection message is logged.
    /// </summary>
    public event EventHandler<LogMessageEventArgs>? MessageLogged;

    /// <summary>
    /// Gets or sets the connection string used to connect to the database.
    /// </summary>
    [Persistent(Encrypted = true)]
    public string? ConnectionString { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to log messages to the appropriate logger.
    /// </summary>
    public bool VerboseLogging { get; set; }

    /// <summary>
    /// Returns no result set to the caller. Each provider decides how the query is run and reports
    /// failures by throwing.
    /// </summary>
    public abstract Task ExecuteQueryAsync(string query, CancellationToken cancellationToken);

    /// <summary>
    /// Releases all resources used by this instance.
    /// </summary>
    public void Dispose()
    {
        // Standard dispose pattern. Cleanup belongs in Dispose(bool).
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases all resources used by this instance.
    /// </summary>
    /// <returns>ValueTask.</returns>
    public virtual ValueTask DisposeAsync()
    {
        // Runs the synchronous Dispose(true) and completes immediately. Connections with
        // asynchronous cleanup must override DisposeAsync.
        this.Dispose(true);
        GC.SuppressFinalize(this);
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// Writes a database connection message to the logger.
    /// </summary>
    /// <param name="logLevel">Message log level.</param>
    /// <param name="message">Message to log.</param>
    public void Log(MessageLevel logLevel, string message) => this.OnMessageLogged(new LogMessageEventArgs(logLevel, message));

    /// <summary>
    /// Releases all resources used by this instance.
    /// </summary>
    /// <param name="disposing">True if called from the Dispose method; otherwise false.</param>
    protected virtual void Dispose(bool disposing)
    {
    }
    /// <summary>
    /// Raises the <see cref="MessageLogged"/> event.
    /// </summary>
    /// <param name="e">Log event data.</param>
    protected virtual void OnMessageLogged(LogMessageEventArgs e)
    {
        // A null argument throws before any subscriber is called. Log always passes a non-null
        // instance.
        ArgumentNullException.ThrowIfNull(e);
        // If no handler is attached, the message is dropped. Log forwards messages here without
        // consulting VerboseLogging.
        this.MessageLogged?.Invoke(this, e);
    }
}
