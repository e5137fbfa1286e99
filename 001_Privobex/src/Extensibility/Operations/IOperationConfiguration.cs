namespace Privobex.Extensibility.Operations;

/// <summary>
/// Provides access to operation configuration.
/// </summary>
public interface IOperationConfiguration
{
    /// <summary>Gets a configured value by property name.</summary>
    /// <param name="propertyName">The property name to query.</param>
    /// <returns>Configured value of the operation.</returns>
    OperationConfigurationValue this[string propertyName] { get; }

    /// <summary>Gets the default argument of the operation.</summary>
    string? DefaultArgument { get; }
    /// <summary>Gets the named arguments of the operation.</summary>
    IReadOnlyDictionary<string, string> NamedArguments { get; }
    /// <summary>Gets the output arguments of the operation.</summary>
    IReadOnlyDictionary<string, ExecutionEngine.RuntimeVariableName> OutArguments { get; }
    /// <summary>Gets the context assigned to the description.</summary>
    object? DescriptionContext { get; }
}
