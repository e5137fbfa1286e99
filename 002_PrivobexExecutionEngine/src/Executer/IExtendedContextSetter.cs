namespace Privobex.ExecutionEngine.Executer;

/// <summary>
/// A host that can give any block entered its own external context; null keeps the current one.
/// </summary>
public interface IExtendedContextSetter
{
    Task<object?> GetExternalContextAsync(ScopedStatementBlock block, IExecuterContext context);
}
