namespace Privobex.ExecutionEngine
{
    /// <summary>
    /// Host callbacks that supply expressions, actions, globals and external contexts.
    /// </summary>
    public interface IExecutionHostEnvironment
    {
        object DefaultExternalContext { get; }

        NamedMethod TryGetGlobalMethod(string methodName);
        /// <summary>
        /// Returning null means no such global exists.
        /// </summary>
        IRuntimeVariable TryGetGlobalVariable(string variableName, IExecuterContext context);

        RuntimeValue EvaluateExpression(string expression, IExecuterContext context);
        ActionExecutionResult ExecuteAction(ActionStatement actionStatement, IExecuterContext context);
        object GetExternalContext(string contextType, string contextValue, IExecuterContext currentContext);
    }
}
