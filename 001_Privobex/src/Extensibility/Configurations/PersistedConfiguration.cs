using System.Collections;
using System.Reflection;
using System.Security;
using Privobex.Extensibility.Operations;
using Privobex.Serialization;

namespace Privobex.Extensibility.Configurations;

/// <summary>
/// Configuration of a server, as an ensure or verify operation's template wants it or as collected
/// from the server: its [Persistent] properties, identified by a type name and a key.
/// </summary>
[SlimSerializable]
public abstract class PersistedConfiguration
{
    /// <summary>
    /// Gets the kind of configuration: the type's [ScriptAlias], or its name.
    /// </summary>
    public virtual string? ConfigurationTypeName => ScriptAliasAttribute.GetPreferredScriptAlias(this.GetType())?.Alias ?? this.GetType().Name;
    /// <summary>
    /// Gets what identifies this configuration among others of its kind: the values of its
    /// [ConfigurationKey] properties, joined with "::".
    /// </summary>
    public virtual string? ConfigurationKey
    {
        get
        {
            var keys = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.IsDefined(typeof(ConfigurationKeyAttribute)))
                .Select(p => p.GetValue(this)?.ToString() ?? string.Empty)
                .ToList();

            return keys.Count > 0 ? string.Join("::", keys) : null;
        }
    }

    /// <summary>
    /// Compares this configuration, as desired, with the actual one, property by property. When
    /// there is no actual configuration, or it does not exist, every desired value is a difference;
    /// a property left null in the template is not compared. A template that must not exist differs
    /// only in Exists, and only from an actual configuration that exists.
    /// </summary>
    public virtual Task<ComparisonResult> CompareAsync(PersistedConfiguration? other, IOperationCollectionContext context)
    {
        var differences = new List<Difference>();
        var otherExists = other != null && (other is not IExistential e || e.Exists);
        if (this is IExistential { Exists: false })
            return Task.FromResult(otherExists ? new ComparisonResult([new Difference(nameof(IExistential.Exists), false, true)]) : ComparisonResult.Identical);
        foreach (var property in this.GetType().GetPersistentProperties(true))
        {
            var desired = property.GetValue(this);
            if (desired == null)
                continue;

            var actual = otherExists ? property.GetValue(other) : null;
            if (!otherExists || !AreEqual(desired, actual))
                differences.Add(new Difference(property.Name, desired, actual));
        }

        return Task.FromResult(new ComparisonResult(differences));
    }

    /// <summary>
    /// Stores this configuration in the host's store.
    /// </summary>
    public virtual Task PersistAsync(ConfigurationPersistenceContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        return context.StoreConfigurationAsync(this);
    }

    private static bool AreEqual(object desired, object? actual)
    {
        return (desired, actual) switch
        {
            (SecureString a, SecureString b) => AH.Unprotect(a) == AH.Unprotect(b),
            (string a, string b) => string.Equals(a, b, StringComparison.Ordinal),
            (IEnumerable a, IEnumerable b) => a.Cast<object?>().SequenceEqual(b.Cast<object?>()),
            _ => Equals(desired, actual)
        };
    }
}
