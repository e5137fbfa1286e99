/*
 * Tags an assembly, class, struct or interface with the products it applies to; allowed once per
 * target and inherited by derived types.
 */
namespace Privobex.Extensibility;

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false, Inherited = true)]
public sealed class AppliesToAttribute(PrivobexProduct products) : Attribute
{
    public PrivobexProduct Products { get; } = products;
}
