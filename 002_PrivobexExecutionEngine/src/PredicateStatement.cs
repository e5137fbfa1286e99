using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Represents a predicate-conditional statement block.
/// </summary>
public sealed class PredicateStatement : Statement
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PredicateStatement"/> class.
    /// </summary>
    /// <param name="predicate">Expression to evaluate.</param>
    /// <param name="trueStatements">Statements to execute if the predicate evaluates to <see langword="true"/>.</param>
    /// <param name="falseStatements">Statements to execute if the predicate evaluates to <see langword="false"/>.</param>
    public PredicateStatement(Predicate predicate, ScopedStatementBlock trueStatements, ScopedStatementBlock? falseStatements = null)
    {
        ArgumentNullException.ThrowIfNull(predicate);
        ArgumentNullException.ThrowIfNull(trueStatements);

        this.Predicate = predicate;
        this.TrueStatements = trueStatements.Copy();
        this.TrueStatements.Parent = this;
        // The else branch is optional and stays null when none is given.
        if (falseStatements != null)
        {
            this.FalseStatements = falseStatements.Copy();
            this.FalseStatements.Parent = this;
        }
    }

    /// <summary>
    /// Gets the predicate to evaluate.
    /// </summary>
    public Predicate Predicate { get; }
    /// <summary>
    /// Gets statements to execute if the predicate evaluates to <see langword="true"/>.
    /// </summary>
    public ScopedStatementBlock TrueStatements { get; }
    /// <summary>
    /// Gets statements to execute if the predicate evaluates to <see langword="false"/>.
    /// </summary>
    public ScopedStatementBlock? FalseStatements { get; }

    internal override bool RequiresStatementSeparator => false;

    /// <summary>
    /// Writes the statement to a <see cref="ScriptWriter"/>.
    /// </summary>
    /// <param name="writer">Target writer.</param>
    protected override void WriteInternal(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        // The top-level call starts a new statement, while nested calls continue the current one.
        this.WriteInternal(writer, nested: false);
    }

    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);

    /// <summary>
    /// Both branches get a traversal context with the same parent.
    /// </summary>
    internal override IEnumerable<ScriptTraversalContext> EnumerateChildContexts(ScriptTraversalContext parent)
    {
        yield return new ScriptTraversalContext(this.TrueStatements, parent);
        if (this.FalseStatements != null)
            yield return new ScriptTraversalContext(this.FalseStatements, parent);
    }
    internal override IEnumerable<ScopedStatementBlock> EnumerateChildScopes()
    {
        yield return this.TrueStatements;
        if (this.FalseStatements != null)
            yield return this.FalseStatements;
    }

    private void WriteInternal(ScriptWriter writer, bool nested)
    {
        if (!nested)
            writer.BeginStatement();

        writer.Write("if ");
        this.Predicate.Write(writer);
        writer.EnterBlock();
        this.TrueStatements.Write(writer);
        writer.ExitBlock();
        if (this.FalseStatements != null)
        {
            // The else begins as its own statement after the true block closes.
            writer.BeginStatement();
            writer.Write("else");
            // An else whose only content is a single if, with no templates, is written as "else
            // if" instead of a nested block.
            if (this.FalseStatements.Templates.Count == 0 && this.FalseStatements.Statements.Length == 1 && this.FalseStatements.Statements[0] is PredicateStatement nestedPredicate)
            {
                writer.Write(' ');
                nestedPredicate.WriteInternal(writer, true);
            }
            else
            {
                writer.EnterBlock();
                this.FalseStatements.Write(writer);
                writer.ExitBlock();
            }
        }
    }

}
