/*
 * Holds a template call as the name, input arguments and output-variable bindings, writes it back
 * to script as call followed by the name and arguments, and hands execution to the executer
 * thread's overload for this statement.
 */
using System.Collections.Frozen;
using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Calls a template resolved by name at run time from the enclosing frames or host globals.
/// </summary>
public sealed class CallTemplateStatement : Statement
{
    public CallTemplateStatement(QualifiedName templateName, IReadOnlyDictionary<string, string>? arguments, IReadOnlyDictionary<string, RuntimeVariableName>? outArguments)
    {
        this.QualifiedTemplateName = templateName ?? throw new ArgumentNullException(nameof(templateName));
        // Both maps are copied into frozen, case-insensitive dictionaries, so later changes to the
        // caller's maps don't reach the statement and names differing only in case are one key; a
        // null map becomes empty.
        this.Arguments = arguments?.ToFrozenDictionary(StringComparer.OrdinalIgnoreCase) ?? FrozenDictionary<string, string>.Empty;
        this.OutArguments = outArguments?.ToFrozenDictionary(StringComparer.OrdinalIgnoreCase) ?? FrozenDictionary<string, RuntimeVariableName>.Empty;
    }

    public QualifiedName QualifiedTemplateName { get; }
    public IReadOnlyDictionary<string, string> Arguments { get; }
    public IReadOnlyDictionary<string, RuntimeVariableName> OutArguments { get; }

    protected override void WriteInternal(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        writer.BeginStatement();
        writer.Write("call ");
        writer.Write(this.QualifiedTemplateName.FullName);
        // With no arguments of either kind the call is still written with empty parentheses.
        if (this.Arguments.Count > 0 || this.OutArguments.Count > 0)
            writer.WriteCallArguments(this.Arguments, this.OutArguments);
        else
            writer.Write("()");
        writer.EndStatement();
    }

    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);
}
