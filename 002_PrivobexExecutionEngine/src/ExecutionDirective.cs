using System.Diagnostics.CodeAnalysis;
using Privobex.ExecutionEngine.Parser;
using Privobex.ExecutionEngine.Variables;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Represents an execution directive against a statement.
/// </summary>
public sealed class ExecutionDirective
{
    private int retryCount;
    private string? asyncToken;
    private string? exclusiveToken;
    private TimeSpan? timeout;
    /// <summary>
    /// Keys are compared ignoring case, so "Retry" and "retry" are the same flag.
    /// </summary>
    private IDictionary<string, string> flags = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Gets or sets the retry count for the statement.
    /// </summary>
    public int RetryCount
    {
        get => this.retryCount;
        set
        {
            // Zero is allowed and negative counts throw.
            ArgumentOutOfRangeException.ThrowIfNegative(value);
            this.retryCount = value;
        }
    }
    /// <summary>
    /// Gets or sets whether the statement will be executed asynchronously.
    /// </summary>
    /// <remarks>
    /// If <see cref="AsyncToken"/> is set, this is implicitly set to <see langword="true"/>.
    /// </remarks>
    public bool Asynchronous { get; set; }
    /// <summary>
    /// Gets or sets a token that can be used to wait for executions to complete.
    /// </summary>
    /// <remarks>
    /// Setting or reading this property implicit modifies the <see cref="Asynchronous"/> property.
    /// </remarks>
    public string? AsyncToken
    {
        // When not asynchronous the stored token is hidden and null is returned, even if one was
        // set.
        get => this.Asynchronous ? this.asyncToken : null;
        set
        {
            this.asyncToken = value;
            // A non-empty token turns asynchronous on; null or empty leaves the flag as it was.
            if (!string.IsNullOrEmpty(value))
                this.Asynchronous = true;
        }
    }
    /// <summary>
    /// Gets the timeout after which execution of the statement will be aborted.
    /// </summary>
    /// <remarks>
    /// This is primarily used for asynchronous statements.
    /// </remarks>
    public TimeSpan? Timeout
    {
        get => this.timeout;
        set
        {
            // Null means no timeout and zero is accepted; only negative spans throw.
            if (value.HasValue && value.Value < TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(value));

            this.timeout = value;
        }
    }
    /// <summary>
    /// Gets or sets whether the statement is exclusive to other exclusive, concurrent statements.
    /// </summary>
    /// <remarks>
    /// An exclusive statement will not run until all other asynchronous statements complete.
    /// </remarks>
    public bool Exclusive { get; set; }
    /// <summary>
    /// Gets the lock name, which can be used to define multiple exclusive groups.
    /// </summary>
    /// <remarks>
    /// Setting or reading this property implicit modifies the <see cref="Exclusive"/> property.
    /// </remarks>
    public string? ExclusiveToken
    {
        // Exclusive with no token reads as an empty string, so callers can tell it apart from not
        // exclusive (null).
        get => this.Exclusive ? this.exclusiveToken ?? string.Empty : null;
        set
        {
            this.exclusiveToken = value;
            // Any non-null token, even empty, makes the statement exclusive, and null clears it.
            this.Exclusive = value is not null;
        }
    }
    /// <summary>
    /// Gets or sets a dictionary of flags to pass to the step.
    /// </summary>
    public IDictionary<string, string> Flags
    {
        get => this.flags;
        [param: AllowNull]
        set => this.flags = value ?? new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
    }
}
