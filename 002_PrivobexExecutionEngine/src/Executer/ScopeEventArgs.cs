/*
 * Event data that carries one read-only ScopeIdentifier, set once by an internal constructor.
 */
using System;

namespace Privobex.ExecutionEngine.Executer
{
    public sealed class ScopeEventArgs : EventArgs
    {
        internal ScopeEventArgs(ScopeIdentifier scope) => this.Scope = scope;

        public ScopeIdentifier Scope { get; }
    }
}
