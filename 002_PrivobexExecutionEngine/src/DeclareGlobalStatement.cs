using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Represents a global variable declaration statement.
/// </summary>
public sealed class DeclareGlobalStatement : Statement
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DeclareGlobalStatement"/>.
    /// </summary>
    /// <param name="variableName">Name of the global variable.</param>
    /// <param name="variableValue">Value of the global variable.</param>
    public DeclareGlobalStatement(RuntimeVariableName variableName, string variableValue = null)
    {
        // A null name is rejected here, so every instance has a name to write.
        this.VariableName = variableName ?? throw new ArgumentNullException(nameof(variableName));
        this.VariableValue = variableValue;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="DeclareGlobalStatement"/>.
    /// </summary>
    /// <param name="variableName">Name of the global variable.</param>
    /// <param name="variableValue">Value of the global variable.</param>
    public DeclareGlobalStatement(string variableName, string variableValue = null)
        : this(RuntimeVariableName.Parse(variableName), variableValue)
    {
    }

    /// <summary>
    /// Gets the name of the global variable.
    /// </summary>
    public RuntimeVariableName VariableName { get; }
    /// <summary>
    /// Gets the value of the global variable.
    /// </summary>
    public string VariableValue { get; }

    /// <summary>
    /// Writes the statement to a <see cref="ScriptWriter"/>.
    /// </summary>
    /// <param name="writer">Target writer.</param>
    protected override void WriteInternal(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        writer.BeginStatement();
        writer.Write("global ");
        writer.Write(this.VariableName.ToString());
        // A null or empty value writes as a declaration with no assignment, so the two forms read
        // back the same.
        if (!string.IsNullOrEmpty(this.VariableValue))
        {
            writer.Write(" = ");
            // The value is written as a literal ending at ';', so it cannot run into the next
            // statement.
            writer.WriteLiteral(this.VariableValue, ';');
        }
        writer.EndStatement();
    }

    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);

    internal override IEnumerable<ScriptErrorInfo> ValidateInternal(ScriptTraversalContext context)
    {
        // A global is valid only in the outermost context and only when every statement before it
        // is also a global. For example "global a; log x; global b" rejects b.
        if (context.ParentContext != null || context.Scope.Statements.TakeWhile(s => s != this).Any(s => s is not DeclareGlobalStatement))
        {
            return [new(ScriptErrorLevel.Error, "\"global\" keywords are only valid at the beginning of a script.", this.Location)];
        }

        return [];
    }
}
