namespace Privobex.ExecutionEngine.Executer;

/// <summary>
/// A host that resolves templates called with a namespace, such as call ns::name().
/// </summary>
public interface IHasNamespacedTemplates
{
    Task<NamedTemplate?> TryGetGlobalTemplateAsync(QualifiedName templateName, IExecuterContext? context);
}
