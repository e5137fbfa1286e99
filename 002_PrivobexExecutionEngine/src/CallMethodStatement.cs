using Privobex.ExecutionEngine.Collections;
using System;
using System.Collections.Generic;

namespace Privobex.ExecutionEngine
{
    /// <summary>
    /// Calls a method resolved by name at run time from the enclosing frames or host globals.
    /// </summary>
    public sealed class CallMethodStatement : Statement
    {
        internal CallMethodStatement(string methodName, Dictionary<string, string> arguments)
        {
            this.MethodName = methodName;
            this.Arguments = ReadOnlyDictionary<string, string>.Wrap(arguments);
        }

        public string MethodName { get; private set; }
        public IReadOnlyDictionary<string, string> Arguments { get; private set; }

        protected override void WriteInternal(ScriptWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.BeginStatement();
            writer.Write("call ");
            writer.Write(this.MethodName);
            // Arguments are written comma-separated between call-list markers; with none, the
            // writer emits empty parentheses.
            if (this.Arguments.Count > 0)
            {
                var first = true;
                writer.EnterCallList();
                foreach (var arg in Arguments)
                {
                    if (!first)
                        writer.Write(',');
                    else
                        first = false;
                    writer.WriteCallArgument(arg.Key, arg.Value);
                }

                writer.ExitCallList();
            }
            else
                writer.Write("()");
            writer.EndStatement();
        }

        /// <summary>
        /// Double dispatch: the executer's overload for this type does the work.
        /// </summary>
        internal override void Execute(Executer executer)
        {
            executer.Execute(this);
        }
    }
}
