using System.Collections.Immutable;

namespace Privobex.ExecutionEngine;

/// <summary>
/// A block of statements with the templates declared in it.
/// </summary>
public sealed class ScopedStatementBlock
{
    public ScopedStatementBlock(IEnumerable<Statement> statements, IEnumerable<NamedTemplate>? templates = null)
    {
        ArgumentNullException.ThrowIfNull(statements);
        this.Statements = [.. statements];

        var byName = new Dictionary<string, NamedTemplate>(StringComparer.OrdinalIgnoreCase);
        foreach (var template in templates ?? [])
            byName[template.Name] = template;
        this.Templates = byName;
    }

    public ImmutableArray<Statement> Statements { get; }
    public IReadOnlyDictionary<string, NamedTemplate> Templates { get; }
    /// <summary>
    /// Gets the statement that owns this block, or null for a script or template body.
    /// </summary>
    public Statement? Parent { get; internal set; }

    /// <summary>
    /// Returns a new block with the same statements and templates and no parent.
    /// </summary>
    public ScopedStatementBlock Copy() => new(this.Statements, this.Templates.Values);

    public void Write(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        foreach (var template in this.Templates.Values)
        {
            writer.EnsureBlankLine();
            writer.BeginStatement();
            template.Write(writer);
        }

        foreach (var statement in this.Statements)
            statement.Write(writer);
    }

    /// <summary>
    /// Enumerates every statement of this block and of the blocks nested in it, depth first.
    /// </summary>
    public IEnumerable<Statement> EnumerateStatements()
    {
        foreach (var statement in this.Statements)
        {
            yield return statement;
            foreach (var child in statement.EnumerateChildScopes())
            {
                foreach (var nested in child.EnumerateStatements())
                    yield return nested;
            }
        }
    }

    /// <summary>
    /// Enumerates a context for this block, then for each nested block and template body.
    /// </summary>
    public IEnumerable<ScriptTraversalContext> Traverse() => Traverse(new ScriptTraversalContext(this, null));

    private static IEnumerable<ScriptTraversalContext> Traverse(ScriptTraversalContext context)
    {
        yield return context;

        foreach (var template in context.Scope.Templates.Values)
        {
            foreach (var nested in Traverse(new ScriptTraversalContext(template.Body, context)))
                yield return nested;
        }

        foreach (var statement in context.Scope.Statements)
        {
            foreach (var child in statement.EnumerateChildContexts(context))
            {
                foreach (var nested in Traverse(child))
                    yield return nested;
            }
        }
    }
}
