using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Variables;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Represents a statement block that is executed once per item in a vector.
/// </summary>
public sealed class IterationBlockStatement : Statement
{
    /// <summary>
    /// Initializes a new instance of the <see cref="IterationBlockStatement"/> class.
    /// </summary>
    /// <param name="iterationVariableName">Name of the variable to hold the current value for the iteration.</param>
    /// <param name="source">Source vector of items to iterate.</param>
    /// <param name="statements">Body of the iteration.</param>
    public IterationBlockStatement(RuntimeVariableName iterationVariableName, string source, ScopedStatementBlock statements)
    {
        // Only null or empty throws here; whether the source is a vector is checked during
        // validation.
        ArgumentException.ThrowIfNullOrEmpty(source);
        ArgumentNullException.ThrowIfNull(statements);

        this.IterationVariableName = iterationVariableName ?? throw new ArgumentNullException(nameof(iterationVariableName));
        this.Source = source;
        // The body is copied and re-parented, as with the other block statements.
        this.Body = statements.Copy();
        this.Body.Parent = this;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="IterationBlockStatement"/> class.
    /// </summary>
    /// <param name="iterationVariableName">Name of the variable to hold the current value for the iteration.</param>
    /// <param name="source">Source vector of items to iterate.</param>
    /// <param name="statements">Body of the iteration.</param>
    public IterationBlockStatement(string iterationVariableName, string source, ScopedStatementBlock statements)
        : this(RuntimeVariableName.Parse(iterationVariableName), source, statements)
    {
    }

    /// <summary>
    /// Gets the name of the variable to hold the current value for the iteration.
    /// </summary>
    public RuntimeVariableName IterationVariableName { get; }
    /// <summary>
    /// Gets the source expression to be iterated.
    /// </summary>
    public string Source { get; }
    /// <summary>
    /// Gets the body of the iteration.
    /// </summary>
    public ScopedStatementBlock Body { get; }

    internal override bool RequiresStatementSeparator => false;

    /// <summary>
    /// Writes the statement to a <see cref="ScriptWriter"/>.
    /// </summary>
    /// <param name="writer">Target writer.</param>
    protected override void WriteInternal(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        writer.BeginStatement();
        writer.Write("foreach ");
        writer.Write(this.IterationVariableName.ToString());
        writer.Write(" in ");
        // Unlike the context loop, the literal ends only at '{'.
        writer.WriteLiteral(this.Source, '{');
        writer.EnterBlock();
        this.Body.Write(writer);
        writer.ExitBlock();
    }

    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);

    internal override IEnumerable<ScriptTraversalContext> EnumerateChildContexts(ScriptTraversalContext parent)
    {
        return [new ScriptTraversalContext(this.Body, parent)];
    }
    internal override IEnumerable<ScopedStatementBlock> EnumerateChildScopes()
    {
        return [this.Body];
    }

    /// <summary>
    /// The source must parse to exactly one value that is an evaluated vector. Parse exceptions are
    /// swallowed and reported as the same error.
    /// </summary>
    internal override IEnumerable<ScriptErrorInfo> ValidateInternal(ScriptTraversalContext context)
    {
        bool success = false;
        try
        {
            var source = ProcessedString.Parse(this.Source);
            // More than one parsed value, such as a vector next to text, fails validation.
            if (source.Values.Length == 1)
            {
                var val = source.Values[0] as IEvaluatedValue;
                success = val?.Type == RuntimeValueType.Vector;
            }
        }
        catch
        {
        }

        if (!success)
        {
            return [new(ScriptErrorLevel.Error, "Iteration source must be a vector value.", this.Location)];
        }

        return [];
    }
}
