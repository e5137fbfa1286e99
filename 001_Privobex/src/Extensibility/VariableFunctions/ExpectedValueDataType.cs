namespace Privobex.Extensibility.VariableFunctions;

/// <summary>
/// Identifies the expected data type for the value being compared.
/// </summary>
public enum ExpectedValueDataType
{
    /// <summary>
    /// String value.
    /// </summary>
    String,
    /// <summary>
    /// Integer value.
    /// </summary>
    Integer,
    /// <summary>
    /// Floating-point value.
    /// </summary>
    Double,
    /// <summary>
    /// Date value.
    /// </summary>
    Date
}
