namespace Privobex.ExecutionEngine.Variables;

/// <summary>
/// A fragment whose value type is known before it is evaluated.
/// </summary>
public interface IEvaluatedValue
{
    RuntimeValueType Type { get; }
}
