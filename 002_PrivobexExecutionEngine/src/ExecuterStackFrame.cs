/*
 * Holds the state of one block on the executer's stack: the block, the index of the next
 * statement, local variables keyed case-insensitively, an iterator that only loop frames have, a
 * Faulted flag for error-handler frames, and an optional external context. The executer creates
 * one frame per block it enters and reuses a loop frame for every pass through Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.ExecutionEngine
{
    internal sealed class ExecuterStackFrame
    {
        private Dictionary<string, IRuntimeVariable> variables = new Dictionary<string, IRuntimeVariable>(StringComparer.OrdinalIgnoreCase);

        public ExecuterStackFrame(ScopedStatementBlock block)
            : this(block, Enumerable.Empty<IRuntimeVariable>())
        {
        }
        public ExecuterStackFrame(ScopedStatementBlock block, IEnumerator<RuntimeValue> iterator)
            : this(block, Enumerable.Empty<IRuntimeVariable>())
        {
            this.Iterator = iterator;
        }
        public ExecuterStackFrame(ScopedStatementBlock block, IEnumerable<IRuntimeVariable> variables)
        {
            this.Block = block;
            foreach (var v in variables)
            {
                // Add throws on names that differ only in case, while CreateVariable replaces the
                // existing entry instead.
                this.variables.Add(v.Name, v);
            }
        }

        public ScopedStatementBlock Block { get; private set; }
        public int StatementIndex { get; private set; }
        public IEnumerator<RuntimeValue> Iterator { get; private set; }
        public bool Faulted { get; set; }
        public object ExternalContext { get; set; }
        public IEnumerable<IRuntimeVariable> Variables
        {
            get { return this.variables.Values; }
        }

        public IRuntimeVariable TryGetVariable(string name)
        {
            IRuntimeVariable variable;
            this.variables.TryGetValue(name, out variable);

            return variable;
        }
        public void CreateVariable(IRuntimeVariable variable)
        {
            this.variables[variable.Name] = variable;
        }

        /// <summary>
        /// Returns the statement and then moves forward. After the last statement it keeps
        /// returning null until Reset is called.
        /// </summary>
        public Statement NextStatement()
        {
            if (this.StatementIndex >= this.Block.Statements.Count)
                return null;

            return this.Block.Statements[this.StatementIndex++];
        }
        public void Reset()
        {
            this.StatementIndex = 0;
        }
    }
}
