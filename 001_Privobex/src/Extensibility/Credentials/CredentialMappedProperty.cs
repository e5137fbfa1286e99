using System.Reflection;
using System.Security;

namespace Privobex.Extensibility.Credentials;

/// <summary>
/// A property of an <see cref="IHasCredentials"/> object that takes the value of the credentials'
/// property of the same name.
/// </summary>
public sealed class CredentialMappedProperty
{
    private CredentialMappedProperty(PropertyInfo property) => this.Property = property;

    public PropertyInfo Property { get; }

    /// <summary>
    /// Gets the public read-write properties of a type, but for CredentialName itself.
    /// </summary>
    public static IEnumerable<CredentialMappedProperty> GetCredentialMappedProperties(Type type)
    {
        ArgumentNullException.ThrowIfNull(type);
        return from p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
               where p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.Name != nameof(IHasCredentials.CredentialName)
               select new CredentialMappedProperty(p);
    }

    /// <summary>
    /// Sets the property from the credentials' property of the same name, converting between
    /// text and secure strings; does nothing when the credentials have no such property.
    /// </summary>
    public void SetValue(object target, ResourceCredentials credentials)
    {
        ArgumentNullException.ThrowIfNull(target);
        ArgumentNullException.ThrowIfNull(credentials);

        var source = credentials.GetType().GetProperty(this.Property.Name, BindingFlags.Public | BindingFlags.Instance);
        if (source == null || !source.CanRead || source.IsDefined(typeof(ObsoleteAttribute)) && source.GetCustomAttribute<ObsoleteAttribute>()!.IsError)
            return;

        var value = source.GetValue(credentials);
        if (value is SecureString secure && this.Property.PropertyType == typeof(string))
            value = AH.Unprotect(secure);
        else if (value is string text && this.Property.PropertyType == typeof(SecureString))
            value = AH.CreateSecureString(text);

        if (value == null || this.Property.PropertyType.IsInstanceOfType(value))
            this.Property.SetValue(target, value);
    }
}
