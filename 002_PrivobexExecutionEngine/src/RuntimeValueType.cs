namespace Privobex.ExecutionEngine;

/// <summary>
/// Shape of a runtime value: text ($), list (@) or map (%).
/// </summary>
public enum RuntimeValueType : byte
{
    Scalar,
    Vector,
    Map
}
