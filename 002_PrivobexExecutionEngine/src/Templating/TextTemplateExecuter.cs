/*
 * Runs a compiled template script and collects its text output, acting as the execution host that
 * ExecuterThread calls back into. Only the Append-Template action is accepted: each one evaluates
 * its first positional argument as a processed string and appends the result to the shared output
 * builder, which ExecuteAsync returns once the run ends. Variables are looked up in the running
 * script first and then in the environment's variable context. Global variables come from an
 * optional environment delegate and log messages go to an optional environment callback, while
 * global templates and external contexts are not available.
 */
using System.Text;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Variables;

namespace Privobex.ExecutionEngine.Templating;

internal sealed class TextTemplateExecuter : IExecutionHostEnvironment
{
    private readonly TextTemplateEnvironment environment;
    private readonly ScopedStatementBlock script;
    private readonly StringBuilder output;

    public TextTemplateExecuter(TextTemplateEnvironment environment, ScopedStatementBlock script)
    {
        this.environment = environment;
        this.script = script;
        this.output = new StringBuilder();
    }

    object IExecutionHostEnvironment.DefaultExternalContext => this.environment.ExternalContext;

    public async Task<string> ExecuteAsync()
    {
        var executer = new ExecuterThread(new AnonymousBlockStatement(this.script), this);
        // Any status above Warning becomes an ExecutionFailureException, so partial output is not
        // returned. The builder is never cleared, so a second call on the same instance returns
        // the text of both runs.
        if (await executer.ExecuteAsync().ConfigureAwait(false) > ExecutionStatus.Warning)
            throw new ExecutionFailureException("Error evaluating template.");

        return this.output.ToString();
    }

    ActiveNamedScope IExecutionHostEnvironment.CreateLogScope(ScopeIdentifier current, ActiveNamedScope? parent)
    {
        return new TemplateLogScope(current, parent, this.environment);
    }

    async Task<ActionExecutionResult> IExecutionHostEnvironment.ExecuteActionAsync(ActionStatement actionStatement, IExecuterContext context)
    {
        // The name check is ordinal and case-sensitive; any other action stops the template with
        // an exception.
        if (actionStatement.ActionName.FullName != "Append-Template")
            throw new ExecutionFailureException(true, "Statement not supported in template evaluation.");
        
        // A missing positional argument is treated as empty text.
        var arg = actionStatement.PositionalArguments.FirstOrDefault() ?? string.Empty;
        var processed = ProcessedString.Parse(arg);
        var value = await processed.EvaluateValueAsync(new TemplateVariableContext(this.environment.GetVariableContext(), context)).ConfigureAwait(false);

        // A null string value appends nothing.
        this.output.Append(value.AsString() ?? string.Empty);

        return ExecutionStatus.Normal;
    }

    Task<object?> IExecutionHostEnvironment.GetExternalContextAsync(string contextType, string contextValue, IExecuterContext currentContext)
    {
        throw new NotSupportedException();
    }

    IVariableEvaluationContext IExecutionHostEnvironment.GetVariableEvaluationContext(IExecuterContext context)
    {
        return new TemplateVariableContext(this.environment.GetVariableContext(), context);
    }

    Task<NamedTemplate?> IExecutionHostEnvironment.TryGetGlobalTemplateAsync(string templateName, IExecuterContext context)
    {
        // No global templates exist here, so every lookup reports none.
        return Task.FromResult<NamedTemplate?>(null);
    }
    Task<IRuntimeVariable?> IExecutionHostEnvironment.TryGetGlobalVariableAsync(RuntimeVariableName variableName, IExecuterContext context)
    {
        // Null when the environment sets no GetGlobalVariable delegate.
        return Task.FromResult(this.environment.GetGlobalVariable?.Invoke(variableName));
    }

    private sealed class TemplateLogScope(ScopeIdentifier current, ActiveNamedScope? parent, TextTemplateEnvironment env) : ActiveNamedScope(current, parent)
    {
        public override void Log(LogLevel level, string message)
        {
            // Messages are dropped when the environment has no Log callback.
            env.Log?.Invoke(level, message);
        }
    }

    /// <summary>
    /// Functions go only to the wrapped context, and give null when it is null; variables try the
    /// executer context first and fall back to the wrapped one.
    /// </summary>
    private sealed class TemplateVariableContext(IVariableEvaluationContext? wrapped,IExecuterContext exec) : IVariableEvaluationContext
    {
        /// <summary>
        /// Blocks the caller until the async lookup completes.
        /// </summary>
        public RuntimeValue? TryEvaluateFunction(RuntimeVariableName functionName, IList<RuntimeValue> arguments)
            => this.TryEvaluateFunctionAsync(functionName, arguments).GetAwaiter().GetResult();
        public Task<RuntimeValue?> TryEvaluateFunctionAsync(RuntimeVariableName functionName, IList<RuntimeValue> arguments)
            => wrapped?.TryEvaluateFunctionAsync(functionName, arguments) ?? Task.FromResult<RuntimeValue?>(null);
        public RuntimeValue? TryGetVariableValue(RuntimeVariableName variableName)
        {
            var val = exec.GetVariableValue(variableName);
            if (val != null)
                return val;

            return wrapped?.TryGetVariableValue(variableName);
        }
        public async ValueTask<RuntimeValue?> TryGetVariableValueAsync(RuntimeVariableName variableName)
        {
            var val = await exec.GetVariableValueAsync(variableName).ConfigureAwait(false);
            if (val != null || wrapped == null)
                return val;

            return await wrapped.TryGetVariableValueAsync(variableName).ConfigureAwait(false);
        }
    }
}
