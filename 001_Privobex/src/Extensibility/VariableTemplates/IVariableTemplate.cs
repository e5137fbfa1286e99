namespace Privobex.Extensibility.VariableTemplates;

/// <summary>
/// Describes a variable that can be used in Pipelines.
/// </summary>
public interface IVariableTemplate
{
    /// <summary>
    /// Gets the name of the variable.
    /// </summary>
    string Name { get; }
    /// <summary>
    /// Gets the variable description.
    /// </summary>
    string? Description { get; }
    /// <summary>
    /// Gets the value of the variable when the pipeline is added to Pipelines,
    /// at least for the pipelines that don't already have a value for this
    /// variable.
    /// </summary>
    string? InitialValue { get; }

    /// <summary>
    /// Gets a value indicating whether this variable requires a value.
    /// </summary>
    bool Required { get; }
    /// <summary>
    /// Gets a value indicating whether the variable contains sensitive information that should be masked.
    /// </summary>
    bool Sensitive { get; }

    /// <summary>Gets the variable type.</summary>
    VariableTemplateType Type { get; }
    /// <summary>Gets a fixed collection of values for ListGroup.</summary>
    IReadOnlyList<string>? ListValues { get; }
    /// <summary>Whether multiple values are allowed in a List.</summary>
    bool ListMultiple { get; }
    /// <summary>If multiple is allowed, then it is restricted to within the set.</summary>
    bool ListRestrict { get; }

    /// <summary>Gets the value to be used when type is <see cref="VariableTemplateType.Boolean"/> and Checked.</summary>
    string? ValueWhenChecked { get; }
}
