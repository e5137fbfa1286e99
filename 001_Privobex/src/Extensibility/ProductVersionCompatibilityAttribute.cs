/*
 * Declares at assembly level a product and the version of it that the assembly is compatible with;
 * an assembly may carry several.
 */
namespace Privobex.Extensibility;

[AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
public sealed class ProductVersionCompatibilityAttribute : Attribute
{
    public ProductVersionCompatibilityAttribute(PrivobexProduct product, Version version)
    {
        this.Product = product;
        this.Version = version;
    }

    /// <summary>
    /// The text goes through Version.Parse, so "1.2" works, but malformed text throws when the
    /// attribute is constructed.
    /// </summary>
    public ProductVersionCompatibilityAttribute(PrivobexProduct product, string version)
        : this(product, Version.Parse(version))
    {
    }

    public PrivobexProduct Product { get; }
    public Version Version { get; }
}
