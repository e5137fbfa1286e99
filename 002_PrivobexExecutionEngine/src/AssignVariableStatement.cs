using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Variables;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Assigns a value to a variable, or to a member of one such as $map.key, evaluating
/// VariableValue through the host.
/// </summary>
public sealed class AssignVariableStatement : Statement
{
    /// <exception cref="FormatException">The target is not a variable or a member of one, or the value cannot be parsed.</exception>
    public AssignVariableStatement(string targetExpression, string variableValue, VariableAssignmentMode mode = VariableAssignmentMode.Default)
    {
        ArgumentException.ThrowIfNullOrEmpty(targetExpression);

        var target = ProcessedString.Parse(targetExpression).Value;
        if (target is VariableTextValue v)
            this.VariableName = v.VariableName;
        else if (target is not IMemberAssignableValue)
            throw new FormatException($"Cannot assign a value to {targetExpression}.");

        // The value is parsed here so a malformed value is reported when the script compiles.
        ProcessedString.Parse(variableValue);

        this.TargetExpression = targetExpression;
        this.VariableValue = variableValue ?? string.Empty;
        this.Mode = mode;
    }
    public AssignVariableStatement(RuntimeVariableName variableName, string variableValue)
        : this((variableName ?? throw new ArgumentNullException(nameof(variableName))).ToString(), variableValue)
    {
    }

    /// <summary>
    /// Gets the assigned variable, or null when the target is a member of a variable.
    /// </summary>
    public RuntimeVariableName? VariableName { get; }
    public string TargetExpression { get; }
    public string VariableValue { get; }
    public VariableAssignmentMode Mode { get; }

    /// <summary>
    /// Serialized as the keyword set, an optional local or global, and the assignment.
    /// </summary>
    protected override void WriteInternal(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        writer.BeginStatement();
        writer.Write("set ");
        if (this.Mode == VariableAssignmentMode.Local)
            writer.Write("local ");
        else if (this.Mode == VariableAssignmentMode.Global)
            writer.Write("global ");
        writer.WriteAssignment(this.TargetExpression, this.VariableValue);
        writer.EndStatement();
    }

    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);
}
