using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Represents a log statement.
/// </summary>
public sealed class LogStatement : Statement
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LogStatement"/> class.
    /// </summary>
    /// <param name="level">Level to report</param>
    /// <param name="text">Text to report.</param>
    public LogStatement(LogLevel level, string text)
    {
        this.Level = level;
        // A null text becomes empty, so writing always has a string.
        this.Text = text ?? string.Empty;
    }

    /// <summary>
    /// Gets the log level of the message.
    /// </summary>
    public LogLevel Level { get; }
    /// <summary>
    /// Gets the text to log.
    /// </summary>
    public string Text { get; }

    /// <summary>
    /// Writes the statement to a <see cref="ScriptWriter"/>.
    /// </summary>
    /// <param name="writer">Target writer.</param>
    protected override void WriteInternal(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        writer.BeginStatement();
        writer.Write("Log-");
        // The level name goes straight into the keyword, for example "Log-Warning".
        writer.Write(this.Level.ToString());
        writer.Write(' ');
        writer.WriteLiteral(this.Text, ';');
        writer.EndStatement();
    }

    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);
}
