using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine.Mapping;

/// <summary>
/// Thrown when a runtime value cannot be converted to the type an operation needs; the constructors
/// taking a value build the message from the value and the target type's short name.
/// </summary>
public class ValueCoercionException : ExecutionFailureException
{
    public ValueCoercionException()
    {
    }
    /// <summary>
    /// The failFast flag is passed through unchanged to the base execution failure.
    /// </summary>
    public ValueCoercionException(bool failFast)
        : base(failFast)
    {
    }
    public ValueCoercionException(string message)
        : base(message)
    {
    }
    public ValueCoercionException(bool failFast, string message)
        : base(failFast, message)
    {
    }
    /// <summary>
    /// Initializes a new instance with a message indicating that a value cannot be converted to the specified type.
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <param name="targetType">The type to convert to.</param>
    public ValueCoercionException(RuntimeValue value, Type targetType) : base($"Cannot convert value \"{value}\" to {targetType.Name} type.")
    {
    }
    /// <summary>
    /// Initializes a new instance with a message indicating that the value for the specified property key cannot be converted to the specified type.
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <param name="targetType">The type to convert to.</param>
    /// <param name="propertyName">The name of the property whose value will be converted.</param>
    public ValueCoercionException(RuntimeValue value, Type targetType, string propertyName) : base($"Cannot convert property \"{propertyName}\" value \"{value}\" to {targetType.Name} type.")
    {
    }
}
