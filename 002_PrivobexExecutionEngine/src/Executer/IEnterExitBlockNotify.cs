namespace Privobex.ExecutionEngine.Executer;

/// <summary>
/// A host that is told when the executer enters and leaves a block.
/// </summary>
public interface IEnterExitBlockNotify
{
    void EnterBlock(ScopedStatementBlock block);
    void ExitBlock(ScopedStatementBlock block);
}
