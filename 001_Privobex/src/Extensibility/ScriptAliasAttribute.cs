/*
 * Gives a class or property one or more alias names and picks the preferred one: the first alias
 * not marked obsolete, or else the first alias found.
 */
using System.Reflection;

namespace Privobex.Extensibility;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
public sealed class ScriptAliasAttribute(string alias) : Attribute
{
    public string Alias { get; } = alias;

    public bool Obsolete { get; set; }

    public static ScriptAliasAttribute? GetPreferredScriptAlias(Type? type) => type is null ? null : GetPreferred(type.GetCustomAttributes<ScriptAliasAttribute>());

    public static ScriptAliasAttribute? GetPreferredScriptAlias(System.Reflection.MemberInfo? member) => member is null ? null : GetPreferred(member.GetCustomAttributes<ScriptAliasAttribute>());

    /// <summary>
    /// Walks the aliases once, in the order reflection returns them, keeping the first as a
    /// fallback and returning at the first non-obsolete alias. For example, [A obsolete, B, C]
    /// gives B, [A obsolete] gives A, and no aliases gives null.
    /// </summary>
    private static ScriptAliasAttribute? GetPreferred(IEnumerable<ScriptAliasAttribute> source)
    {
        ScriptAliasAttribute? preferred = null;
        foreach (var alias in source)
        {
            if (preferred is null)
                preferred = alias;
            if (!alias.Obsolete)
                return alias;
        }
        return preferred;
    }
}
