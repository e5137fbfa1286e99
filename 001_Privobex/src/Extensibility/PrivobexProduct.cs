namespace Privobex.Extensibility;

/// <summary>
/// Specifies a product by flags.
/// </summary>
[Flags]
public enum PrivobexProduct
{
    /// <summary>
    /// Unspecified product.
    /// </summary>
    Unspecified = 0x00,
    /// <summary>
    /// Represents BuildMaster.
    /// </summary>
    BuildMaster = 0x01,
    /// <summary>
    /// Represents ProGet.
    /// </summary>
    ProGet = 0x02,
    /// <summary>
    /// Represents Otter.
    /// </summary>
    Otter = 0x04
}
