namespace Privobex.ExecutionEngine
{
    /// <summary>
    /// Variable that exists only while the script runs, held in a stack frame.
    /// </summary>
    internal sealed class ExecutionOnlyRuntimeVariable : IRuntimeVariable
    {
        public ExecutionOnlyRuntimeVariable(string name, RuntimeValue value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; private set; }
        public RuntimeValue Value { get; set; }
        public RuntimeValueType Type
        {
            // Any value with a string form counts as scalar; everything else is treated as a
            // vector.
            get { return (this.Value.AsString() != null) ? RuntimeValueType.Scalar : RuntimeValueType.Vector; }
        }

        RuntimeValue IRuntimeVariable.GetValue()
        {
            return this.Value;
        }
        void IRuntimeVariable.SetValue(RuntimeValue value)
        {
            this.Value = value;
        }
    }
}
