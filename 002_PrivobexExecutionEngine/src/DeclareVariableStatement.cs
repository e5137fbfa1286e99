using System;
namespace Privobex.ExecutionEngine
{
    /// <summary>
    /// Declares a local variable in the innermost frame, evaluating VariableValue through the host.
    /// </summary>
    public sealed class DeclareVariableStatement : Statement
    {
        internal DeclareVariableStatement(string variableName, string variableValue)
        {
            this.VariableName = variableName;
            this.VariableValue = variableValue;
        }

        public string VariableName { get; private set; }
        public string VariableValue { get; private set; }

        /// <summary>
        /// Serialized as the keyword local followed by the assignment.
        /// </summary>
        protected override void WriteInternal(ScriptWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.BeginStatement();
            writer.Write("local ");
            writer.WriteAssignment(this.VariableName, this.VariableValue);
            writer.EndStatement();
        }

        internal override void Execute(Executer executer)
        {
            executer.Execute(this);
        }
    }
}
