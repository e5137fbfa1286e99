namespace Privobex.Extensibility.PromotionRequirements;

/// <summary>
/// State of a requirement.
/// </summary>
public enum PromotionRequirementState
{
    /// <summary>
    /// Not met.
    /// </summary>
    NotMet,
    /// <summary>
    /// Not applicable.
    /// </summary>
    NotApplicable,
    /// <summary>
    /// Met.
    /// </summary>
    Met
}
