/*
 * Turns objects into XML of their [Persistent] properties and back. Write and WriteValue recurse
 * through values, and Read and ReadValue mirror them on the way back. ResolveType maps the stored
 * Type attribute to a loaded type, both for reading and for GetPersistedType, which checks the
 * type without building anything. Encrypted properties use an AES key that GetKey reads from the
 * configuration in SDK.Current, so that must be set before any encrypted property is written or
 * read.
 */
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace Privobex.Serialization;

/// <summary>
/// Stores objects as XML of their [Persistent] properties:
/// &lt;Object Type="Namespace.Type,Assembly"&gt;&lt;Property Name="..."&gt;value&lt;/Property&gt;...&lt;/Object&gt;.
/// An encrypted property is stored encrypted with the key the host configures as
/// <see cref="EncryptionKeyConfigKey"/> (base64 of a 128, 192 or 256-bit AES key).
/// </summary>
public static class Persistence
{
    /// <summary>
    /// The configuration value stored under this key must be base64 that decodes to 16, 24 or 32
    /// bytes.
    /// </summary>
    public const string EncryptionKeyConfigKey = "PersistenceEncryptionKey";

    /// <summary>
    /// Gets the [Persistent] properties of a type.
    /// </summary>
    /// <param name="inherit">True to also count a property whose overridden base declaration is [Persistent].</param>
    public static IEnumerable<PropertyInfo> GetPersistentProperties(this Type type, bool inherit)
    {
        ArgumentNullException.ThrowIfNull(type);
        // Indexed properties are skipped because GetValue and SetValue are later called with no
        // index arguments.
        return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetIndexParameters().Length == 0 && Attribute.IsDefined(p, typeof(PersistentAttribute), inherit));
    }

    public static string SerializeToPersistedObjectXml(object instance)
    {
        ArgumentNullException.ThrowIfNull(instance);
        // No indentation or line breaks are added, so the stored string holds only the elements
        // and their values.
        return Write(instance).ToString(SaveOptions.DisableFormatting);
    }

    /// <exception cref="InvalidOperationException">The stored type cannot be found.</exception>
    public static object? DeserializeFromPersistedObjectXml(string? xml)
    {
        // Null, empty and whitespace-only input yields null instead of an XML parse error.
        if (string.IsNullOrWhiteSpace(xml))
            return null;

        // Malformed XML throws XmlException from Parse. A Type attribute that cannot be resolved
        // throws InvalidOperationException from Read.
        return Read(XElement.Parse(xml));
    }

    /// <summary>
    /// Reads an object of type T; returns false for other types and for XML that cannot be read.
    /// </summary>
    /// <param name="allowDerivedTypes">True to also accept types derived from T.</param>
    public static bool TryDeserializeFromPersistedObjectXml<T>(string? xml, out T? value, bool allowDerivedTypes) where T : class
    {
        value = null;
        try
        {
            var type = GetPersistedType(xml);
            // The stored type is checked before anything is built, so an object of another type is
            // never constructed. With allowDerivedTypes false, only an exact match passes; a
            // stored subclass of T returns false.
            if (type == null || !(type == typeof(T) || (allowDerivedTypes && typeof(T).IsAssignableFrom(type))))
                return false;

            value = (T?)DeserializeFromPersistedObjectXml(xml);
            return value != null;
        }
        catch
        {
            // Any failure here, such as a failed decryption or a value that cannot be converted,
            // becomes false with value left null.
            return false;
        }
    }

    /// <summary>
    /// Returns the type an object was stored as, or null when it cannot be found.
    /// </summary>
    internal static Type? GetPersistedType(string? xml)
    {
        if (string.IsNullOrWhiteSpace(xml))
            return null;

        try
        {
            // Only the root Type attribute is read; no instance is created and no properties are
            // decrypted.
            return ResolveType((string?)XElement.Parse(xml).Attribute("Type"));
        }
        catch (System.Xml.XmlException)
        {
            return null;
        }
    }

    private static XElement Write(object instance)
    {
        var type = instance.GetType();
        // The assembly is given by simple name only, without version, culture or key, so
        // ResolveType can find it as long as an assembly of that name is loaded.
        var element = new XElement("Object", new XAttribute("Type", type.FullName + "," + type.Assembly.GetName().Name));
        foreach (var property in type.GetPersistentProperties(true))
        {
            var value = property.GetValue(instance);
            // Null properties are left out, so on reading they keep whatever the constructor set.
            if (value == null)
                continue;

            var propertyElement = new XElement("Property", new XAttribute("Name", property.Name));
            // The attribute is never null here because GetPersistentProperties(true) selected this
            // property for it, possibly from an overridden base declaration.
            if (property.GetCustomAttribute<PersistentAttribute>(true)!.Encrypted)
            {
                // The whole Value element is encrypted, wrapper included, and Read parses the
                // decrypted text back into an element. For example, "abc" becomes
                // "<Value>abc</Value>" before encryption, and the base64 result is the property's
                // text with Encrypted="true".
                propertyElement.Add(new XAttribute("Encrypted", true), Encrypt(WriteValue(value).ToString(SaveOptions.DisableFormatting)));
            }
            else
            {
                // Without encryption, the Value element's child nodes move directly under
                // Property, so Read uses the Property element itself as the value element.
                propertyElement.Add(WriteValue(value).Nodes());
            }

            element.Add(propertyElement);
        }

        return element;
    }

    private static XElement WriteValue(object value)
    {
        var element = new XElement("Value");
        // Case order matters. A string is both IConvertible and IEnumerable, and a byte[] is
        // IEnumerable, so both must be matched first. Enums are IConvertible and are written by
        // name.
        switch (value)
        {
            case string s:
                element.Value = s;
                break;
            case SecureString ss:
                element.Value = AH.Unprotect(ss)!;
                break;
            case byte[] bytes:
                element.Value = Convert.ToBase64String(bytes);
                break;
            case IConvertible c:
                element.Value = c.ToString(CultureInfo.InvariantCulture);
                break;
            case IEnumerable items:
                foreach (var item in items)
                    element.Add(new XElement("Item", item == null ? null : WriteValue(item).Nodes()));
                break;
            default:
                // Any other object is nested as a full Object element with its own Type attribute,
                // so a value of a derived type keeps its runtime type.
                element.Add(Write(value));
                break;
        }

        return element;
    }

    private static object Read(XElement element)
    {
        var typeName = (string?)element.Attribute("Type");
        var type = ResolveType(typeName) ?? throw new InvalidOperationException($"Type {typeName} was not found.");
        // Passing true lets a non-public parameterless constructor be used. A type without a
        // parameterless constructor throws here.
        var instance = Activator.CreateInstance(type, true)!;

        // Stored names match properties case-insensitively. The continue below skips stored
        // properties the type no longer has.
        var properties = type.GetPersistentProperties(true).ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
        foreach (var propertyElement in element.Elements("Property"))
        {
            if (!properties.TryGetValue((string?)propertyElement.Attribute("Name") ?? string.Empty, out var property))
                continue;

            // A missing Encrypted attribute casts to null, which takes the plain branch.
            var valueElement = (bool?)propertyElement.Attribute("Encrypted") == true
                ? XElement.Parse(Decrypt(propertyElement.Value))
                : propertyElement;

            property.SetValue(instance, ReadValue(valueElement, property.PropertyType));
        }

        return instance;
    }

    private static object? ReadValue(XElement element, Type type)
    {
        // Nullable types are unwrapped, so an int? property is read as an int.
        type = Nullable.GetUnderlyingType(type) ?? type;
        if (type == typeof(string))
            return element.Value;
        if (type == typeof(SecureString))
            return AH.CreateSecureString(element.Value);
        if (type == typeof(byte[]))
            return Convert.FromBase64String(element.Value);
        // Enums are checked before IConvertible because Convert.ChangeType cannot turn a name into
        // an enum value, while Enum.Parse accepts the name WriteValue wrote.
        if (type.IsEnum)
            return Enum.Parse(type, element.Value);
        if (typeof(IConvertible).IsAssignableFrom(type))
            return Convert.ChangeType(element.Value, type, CultureInfo.InvariantCulture);

        // The item type is the array element type or the first generic argument; for example,
        // List<string> gives string.
        var itemType = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
        if (itemType != null && typeof(IEnumerable).IsAssignableFrom(type))
        {
            // An Item with neither child elements nor text is read as null.
            var items = element.Elements("Item").Select(i => i.HasElements || i.Value.Length > 0 ? ReadValue(i, itemType) : null).ToList();
            var array = Array.CreateInstance(itemType, items.Count);
            for (int i = 0; i < items.Count; i++)
                array.SetValue(items[i], i);

            // Arrays, and interfaces an array satisfies such as IEnumerable<string>, take the
            // array itself. Any other type is built from it, for example new List<int>(int[]).
            return type.IsAssignableFrom(array.GetType()) ? array : Activator.CreateInstance(type, array);
        }

        // A value that is not simple or a collection must hold a nested Object element.
        return Read(element.Element("Object") ?? throw new InvalidOperationException("Expected an object value."));
    }

    /// <summary>
    /// Finds a type by its "Namespace.Type,Assembly" name, or by a name in its [PersistFrom].
    /// </summary>
    private static Type? ResolveType(string? typeName)
    {
        if (string.IsNullOrEmpty(typeName))
            return null;

        // The direct lookup covers names of types in loaded or loadable assemblies. The scan below
        // also covers [PersistFrom] names.
        var type = Type.GetType(typeName, false);
        if (type != null)
            return type;

        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Assemblies that load only partly are still searched, using the types that did
                // load.
                types = ex.Types.Where(t => t != null).ToArray()!;
            }

            foreach (var candidate in types)
            {
                var name = candidate.FullName + "," + candidate.Assembly.GetName().Name;
                // The current name must match exactly, while [PersistFrom] names match
                // case-insensitively. The first match in assembly order wins.
                if (string.Equals(name, typeName, StringComparison.Ordinal)
                    || candidate.GetCustomAttributes<PersistFromAttribute>(false).Any(a => string.Equals(a.TypeName, typeName, StringComparison.OrdinalIgnoreCase)))
                {
                    return candidate;
                }
            }
        }

        return null;
    }

    private static byte[] GetKey()
    {
        // A missing SDK.Current or an empty value ends in the exception below, both when writing
        // and when reading.
        var key = SDK.Current?.GetConfigValue(EncryptionKeyConfigKey);
        if (string.IsNullOrEmpty(key))
            throw new InvalidOperationException($"No encryption key is configured ({EncryptionKeyConfigKey}); encrypted properties cannot be stored or read.");

        // Assigning this to Aes.Key throws CryptographicException unless it is 16, 24 or 32 bytes.
        return Convert.FromBase64String(key);
    }

    private static string Encrypt(string text)
    {
        using var aes = Aes.Create();
        aes.Key = GetKey();
        // Each Aes instance starts with a random IV, so the same text encrypts differently each
        // time.
        var iv = aes.IV;
        var encrypted = aes.EncryptCbc(PrivobexLib.UTF8Encoding.GetBytes(text), iv);
        // The output is the 16-byte IV followed by the ciphertext. For example, 5 bytes of text
        // pad to one 16-byte block, giving 32 bytes, or 44 base64 characters.
        return Convert.ToBase64String([.. iv, .. encrypted]);
    }

    private static string Decrypt(string text)
    {
        var data = Convert.FromBase64String(text);
        using var aes = Aes.Create();
        aes.Key = GetKey();
        // The first 16 bytes are the IV and the rest is ciphertext. A different key usually fails
        // the padding check with CryptographicException.
        return PrivobexLib.UTF8Encoding.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
    }
}
