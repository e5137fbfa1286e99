/*
 * Lets the executer hand the real work to its host: running actions, finding global templates and
 * variables, creating log scopes, building evaluation contexts and resolving external contexts by
 * type and value.
 */
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Variables;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Host callbacks that supply log scopes, actions, globals, variables and external contexts.
/// </summary>
public interface IExecutionHostEnvironment
{
    /// <summary>
    /// Used when no frame on the stack sets an external context.
    /// </summary>
    object? DefaultExternalContext { get; }

    ActiveNamedScope CreateLogScope(ScopeIdentifier current, ActiveNamedScope? parent);
    Task<NamedTemplate?> TryGetGlobalTemplateAsync(string templateName, IExecuterContext? context);
    Task<IRuntimeVariable?> TryGetGlobalVariableAsync(RuntimeVariableName variableName, IExecuterContext context);

    IVariableEvaluationContext GetVariableEvaluationContext(IExecuterContext? context);
    Task<ActionExecutionResult> ExecuteActionAsync(ActionStatement actionStatement, IExecuterContext context);
    Task<object?> GetExternalContextAsync(string contextType, string? contextValue, IExecuterContext currentContext);
}
