// Stand-in for the product server's argument mapping: operation properties are named in scripts by
// their [ScriptAlias], outputs are marked [Output], and [DisableVariableExpansion] keeps a value
// as written.
using System.Reflection;
using Privobex.ExecutionEngine.Mapping;
using Privobex.Extensibility;

namespace Privobex.Host;

public sealed class HostPropertyMapper : CoreScriptPropertyMapper
{
    protected override Type TemplateContainerType => typeof(ITemplateContainer<>);
    protected override PropertyInfo GetTemplateContainerTemplateProperty(Type templateType) => typeof(ITemplateContainer<>).MakeGenericType(templateType).GetProperty(nameof(ITemplateContainer<object>.Template))!;
    protected override IEnumerable<string> GetScriptAliases(PropertyInfo property) => property.GetCustomAttributes<ScriptAliasAttribute>().Select(a => a.Alias);
    protected override bool IsOutputProperty(PropertyInfo property) => property.IsDefined(typeof(OutputAttribute));
    protected override bool ShouldExpandVariables(PropertyInfo property) => !property.IsDefined(typeof(DisableVariableExpansionAttribute));
}
