/*
 * Holds a with block and its directive, writes them back as script text, and sends execution and
 * traversal to the executer and to its one body block. The directive values are read through on
 * each access instead of being stored here.
 */
using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Represents a with statement: a block run under execution directives (retry, async, lock,
/// timeout and other flags).
/// </summary>
public sealed class ExecutionDirectiveStatement : Statement
{
    public ExecutionDirectiveStatement(ScopedStatementBlock body, ExecutionDirective directive)
    {
        ArgumentNullException.ThrowIfNull(body);
        this.Directive = directive ?? throw new ArgumentNullException(nameof(directive));
        // The body is copied and then claimed, so the block passed in keeps its own parent and
        // this statement owns the copy.
        this.Body = body.Copy();
        this.Body.Parent = this;
    }

    public ScopedStatementBlock Body { get; }
    public ExecutionDirective Directive { get; }
    public int RetryCount => this.Directive.RetryCount;
    public bool Asynchronous => this.Directive.Asynchronous;
    public string? AsyncToken => this.Directive.AsyncToken;
    public bool Exclusive => this.Directive.Exclusive;
    public string? ExclusiveToken => this.Directive.ExclusiveToken;
    public TimeSpan? Timeout => this.Directive.Timeout;

    internal override bool RequiresStatementSeparator => false;

    protected override void WriteInternal(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        // Items are written in a fixed order: retry, async, lock, timeout, then the extra flags as
        // given. For retry 3 and lock x the header is with retry = 3, lock = x.
        var items = new List<(string Key, string? Value)>();
        if (this.RetryCount > 0)
            items.Add(("retry", this.RetryCount.ToString()));
        if (this.Asynchronous)
            items.Add(("async", this.AsyncToken));
        if (this.Exclusive)
            items.Add(("lock", this.ExclusiveToken));
        if (this.Timeout.HasValue)
            items.Add(("timeout", ((int)this.Timeout.Value.TotalSeconds).ToString()));
        foreach (var flag in this.Directive.Flags)
            items.Add((flag.Key, flag.Value));

        writer.BeginStatement();
        writer.Write("with ");
        for (int i = 0; i < items.Count; i++)
        {
            if (i > 0)
                writer.Write(", ");
            writer.Write(items[i].Key);
            // An item with a null or empty value is written as its key alone, such as async with
            // no token.
            if (!string.IsNullOrEmpty(items[i].Value))
            {
                writer.Write(" = ");
                writer.WriteLiteral(items[i].Value!, ',', '{');
            }
        }
        writer.EnterBlock();
        this.Body.Write(writer);
        writer.ExitBlock();
    }

    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);

    internal override IEnumerable<ScriptTraversalContext> EnumerateChildContexts(ScriptTraversalContext parent) => [new ScriptTraversalContext(this.Body, parent)];
    internal override IEnumerable<ScopedStatementBlock> EnumerateChildScopes() => [this.Body];
}
