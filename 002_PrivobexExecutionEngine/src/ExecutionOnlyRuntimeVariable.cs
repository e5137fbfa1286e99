namespace Privobex.ExecutionEngine;

/// <summary>
/// Variable that exists only while the script runs, held in a stack frame.
/// </summary>
internal sealed class ExecutionOnlyRuntimeVariable : ISettableRuntimeVariable
{
    public ExecutionOnlyRuntimeVariable(RuntimeVariableName name, RuntimeValue value)
    {
        this.Name = name;
        this.Value = value;
    }
    /// <summary>
    /// An out variable of a template: it starts empty, and its value is written to assignTo in
    /// the caller when the template's frame is popped.
    /// </summary>
    public ExecutionOnlyRuntimeVariable(RuntimeVariableName name, RuntimeVariableName assignTo)
        : this(name, RuntimeValue.Default(name.Type))
    {
        this.AssignToVariable = assignTo;
    }

    public RuntimeVariableName Name { get; private set; }
    public RuntimeValue Value { get; set; }
    public RuntimeVariableName? AssignToVariable { get; }

    public RuntimeValue GetValue()
    {
        return this.Value;
    }
    public void SetValue(RuntimeValue value)
    {
        this.Value = value;
    }
    public override string ToString() => this.Name.ToString();
}
