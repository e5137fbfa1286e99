/*
 * Holds a call to a named action with its positional, named and out arguments, and hands itself to
 * an ExecuterThread to run or writes itself back out as script text. All argument collections are
 * made immutable on construction, and null inputs become empty collections. Named and out argument
 * keys are matched case-insensitively. The written form is the full action name, then
 * comma-separated positional literals, then one parenthesised list holding the named and out
 * arguments.
 */
using System.Collections.Frozen;
using System.Collections.Immutable;
using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine;

public sealed class ActionStatement : Statement
{
    public ActionStatement(QualifiedName actionName, IReadOnlyDictionary<string, string> arguments = null, IEnumerable<string> positionalArguments = null, IReadOnlyDictionary<string, RuntimeVariableName> outArguments = null)
    {
        this.ActionName = actionName ?? throw new ArgumentNullException(nameof(actionName));
        this.Arguments = arguments?.ToFrozenDictionary(StringComparer.OrdinalIgnoreCase) ?? FrozenDictionary<string, string>.Empty;
        this.PositionalArguments = (positionalArguments ?? []).ToImmutableArray();
        this.OutArguments = outArguments?.ToFrozenDictionary(StringComparer.OrdinalIgnoreCase) ?? FrozenDictionary<string, RuntimeVariableName>.Empty;
    }
    /// <summary>
    /// Parses the dotted name text through QualifiedName.Parse and then follows the same path as
    /// the QualifiedName constructor.
    /// </summary>
    public ActionStatement(string actionName, IReadOnlyDictionary<string, string> arguments = null, IEnumerable<string> positionalArguments = null, IReadOnlyDictionary<string, RuntimeVariableName> outArguments = null) 
        : this(QualifiedName.Parse(actionName), arguments, positionalArguments, outArguments)
    {
    }

    public QualifiedName ActionName { get; }
    public IReadOnlyDictionary<string, string> Arguments { get; }
    public ImmutableArray<string> PositionalArguments { get; }
    public IReadOnlyDictionary<string, RuntimeVariableName> OutArguments { get; }

    protected override void WriteInternal(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        writer.BeginStatement();
        writer.Write(this.ActionName.FullName);

        if (this.PositionalArguments.Length > 0)
        {
            writer.Write(' ');
            bool first = true;
            foreach (string argumentValue in this.PositionalArguments)
            {
                if (!first)
                {
                    writer.Write(", ");
                }
                else
                {
                    first = false;
                }

                // Each value is written with ',', ';' and '(' as delimiters, so a value containing
                // any of them is quoted instead of being written bare.
                writer.WriteLiteral(argumentValue, ',', ';', '(');
            }
        }
        // Named and out arguments share one parenthesised list after any positional arguments,
        // separated by commas.
        if (this.Arguments.Count > 0 || this.OutArguments.Count > 0)
        {
            writer.WriteCallArguments(this.Arguments, this.OutArguments);
        }
        else if (this.PositionalArguments.Length == 0)
        {
            writer.Write("()");
        }

        writer.EndStatement();
    }

    /// <summary>
    /// Picks the ExecuterThread overload for ActionStatement, so running the statement goes through
    /// the executer instead of the statement itself.
    /// </summary>
    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);
}
