using System.Reflection;

namespace Privobex.Extensibility;

/// <summary>
/// In Script runtimes, instructs functions in the assembly (with no explicit NamespaceAttribute) to be resolved with
/// the specified namespace.
/// </summary>
/// <remarks>
/// <para>In .NET runtimes, apply this attribute to the assembly to define a global namespace for all functions.</para>
/// </remarks>
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
public sealed class ScriptNamespaceAttribute : Attribute
{
    /// <summary>
    /// The name is stored as given; null or empty is not checked here.
    /// </summary>
    public ScriptNamespaceAttribute(string namespaceName)
    {
        this.Namespace = namespaceName;
    }

    public string Namespace { get; }
    /// <summary>
    /// Read only by the two-argument GetScriptNamespace when asked to return null; the one-argument
    /// overload ignores it.
    /// </summary>
    public bool PreferUnqualified { get; set; }

    /// <summary>
    /// Gets the script namespace defined for the specified type. If no namespace is defined on the type or the assembly,
    /// the assembly name is return.
    /// </summary>
    /// <remarks>
    /// The <see cref="PreferUnqualified"/> property is ignored by this method.
    /// </remarks>
    /// <param name="type">Type to get the script namespace from.</param>
    public static string GetScriptNamespace(Type type) => GetScriptNamespace(type, false);
    /// <summary>
    /// Gets the script namespace defined for the specified type. If no namespace is defined on the type or the assembly,
    /// the assembly name is return.
    /// </summary>
    /// <param name="type">Type to get the script namespace from.</param>
    /// <param name="returnNullIfPreferUnqualified">
    /// If <see cref="PreferUnqualified"/> is true, return null for the namespace.
    /// </param>
    public static string? GetScriptNamespace(Type type, bool returnNullIfPreferUnqualified)
    {
        // A type-level attribute wins over the assembly-level one, so one class can override the
        // assembly's namespace.
        var nsAttr = type.GetCustomAttribute<ScriptNamespaceAttribute>() ?? type.Assembly.GetCustomAttribute<ScriptNamespaceAttribute>();
        // With no attribute on either the type or the assembly, the assembly's simple name is the
        // namespace.
        if (nsAttr == null)
            return type.Assembly.GetName().Name;
        else if (returnNullIfPreferUnqualified && nsAttr.PreferUnqualified)
            return null;
        else
            return nsAttr.Namespace;
    }
}
