using Privobex.ExecutionEngine.Variables;

namespace Privobex.ExecutionEngine.Templating;

/// <summary>
/// What a text template can reach while it runs: the external context, the variables and
/// functions of its caller, the caller's global variables, and a sink for its log messages.
/// </summary>
public sealed class TextTemplateEnvironment
{
    public object? ExternalContext { get; init; }
    public Func<IVariableEvaluationContext?> GetVariableContext { get; init; } = () => null;
    public Func<RuntimeVariableName, IRuntimeVariable?>? GetGlobalVariable { get; init; }
    public Action<LogLevel, string>? Log { get; init; }
}
