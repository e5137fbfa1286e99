// Stand-in for the product server's script host: the host's part of running a script with the
// Privobex execution engine, and no more. It prints log messages, resolves variables through the
// engine, and hands actions to the handlers it was given.
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Parser;
using Privobex.ExecutionEngine.Variables;

namespace Privobex.Host;

public delegate Task<ExecutionStatus> ActionHandler(ActionStatement action, IExecuterContext context, ActiveNamedScope log);

public class ScriptHost : IExecutionHostEnvironment
{
    private readonly TextWriter output;

    public ScriptHost(TextWriter output) => this.output = output;

    /// <summary>
    /// Gets the handlers of the actions a script may run, by action name.
    /// </summary>
    public Dictionary<string, ActionHandler> Actions { get; } = new(StringComparer.OrdinalIgnoreCase);

    object? IExecutionHostEnvironment.DefaultExternalContext => null;

    /// <summary>
    /// Compiles a script; the compiler's messages are printed, and null is returned when it fails.
    /// </summary>
    public ScopedStatementBlock? Compile(string scriptText)
    {
        var result = Compiler.CompileText(scriptText);
        foreach (var error in result.Errors)
            this.output.WriteLine(error);
        return result.Script;
    }

    public Task<ExecutionStatus> ExecuteAsync(ScopedStatementBlock script) => new ExecuterThread(new AnonymousBlockStatement(script), this).ExecuteAsync();

    ActiveNamedScope IExecutionHostEnvironment.CreateLogScope(ScopeIdentifier current, ActiveNamedScope? parent) => new ConsoleLogScope(current, parent, this.output);

    public virtual async Task<ActionExecutionResult> ExecuteActionAsync(ActionStatement actionStatement, IExecuterContext context)
    {
        if (this.Actions.TryGetValue(actionStatement.ActionName.FullName, out var handler))
            return await handler(actionStatement, context, context.LogScope).ConfigureAwait(false);

        context.LogScope.Log(LogLevel.Error, $"Unknown action: {actionStatement.ActionName}");
        return ExecutionStatus.Error;
    }

    /// <summary>
    /// A for or foreach context block runs with the context value as its external context.
    /// </summary>
    Task<object?> IExecutionHostEnvironment.GetExternalContextAsync(string contextType, string? contextValue, IExecuterContext currentContext) => Task.FromResult<object?>(contextValue);

    public virtual IVariableEvaluationContext GetVariableEvaluationContext(IExecuterContext? context) => new HostVariableContext(context);

    Task<NamedTemplate?> IExecutionHostEnvironment.TryGetGlobalTemplateAsync(string templateName, IExecuterContext? context) => Task.FromResult<NamedTemplate?>(null);
    Task<IRuntimeVariable?> IExecutionHostEnvironment.TryGetGlobalVariableAsync(RuntimeVariableName variableName, IExecuterContext context) => Task.FromResult<IRuntimeVariable?>(null);

    private sealed class ConsoleLogScope(ScopeIdentifier current, ActiveNamedScope? parent, TextWriter output) : ActiveNamedScope(current, parent)
    {
        public override void Log(LogLevel level, string message)
        {
            lock (output)
                output.WriteLine($"[{level}] {message}");
        }
    }

    /// <summary>
    /// Variables come from the running script; the host has no variable functions of its own.
    /// </summary>
    protected class HostVariableContext(IExecuterContext? context) : IVariableEvaluationContext
    {
        public RuntimeValue? TryGetVariableValue(RuntimeVariableName variableName) => context?.GetVariableValue(variableName);
        public ValueTask<RuntimeValue?> TryGetVariableValueAsync(RuntimeVariableName variableName) => context?.GetVariableValueAsync(variableName) ?? ValueTask.FromResult<RuntimeValue?>(null);
        public RuntimeValue? TryEvaluateFunction(RuntimeVariableName functionName, IList<RuntimeValue> arguments) => this.TryEvaluateFunctionAsync(functionName, arguments).GetAwaiter().GetResult();
        public virtual Task<RuntimeValue?> TryEvaluateFunctionAsync(RuntimeVariableName functionName, IList<RuntimeValue> arguments) => Task.FromResult<RuntimeValue?>(null);
    }
}
