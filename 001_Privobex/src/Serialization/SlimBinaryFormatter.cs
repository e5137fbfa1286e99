/*
 * Encodes object graphs as a tagged binary stream and decodes them back. Serialize and Deserialize
 * wrap the caller's stream, left open, and call Write or Read, which recurse through properties
 * and items. Write picks a tag from the value's runtime type and then writes its payload; Read
 * switches on that tag. The handler table in registeredTypes is shared across the process, so both
 * the writing and the reading process must register a type before data holding it is read.
 * Composite types are named by assembly-qualified name and resolved among the loaded assemblies.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using System.Security;

namespace Privobex.Serialization;

/// <summary>
/// Writes and reads object graphs in a compact binary form, for jobs sent to an agent and their
/// results. Each value starts with a tag byte. Objects are written by type name and properties, and
/// only for [SlimSerializable] types and <see cref="ISlimSerializablePropertyContainer"/>s; other
/// types may register their own handlers.
/// </summary>
public static class SlimBinaryFormatter
{
    /// <summary>
    /// Each member's value is the byte written, starting at 0 in declaration order. Reordering or
    /// inserting members changes the format, so new tags belong at the end.
    /// </summary>
    private enum Tag : byte
    {
        Null,
        String,
        Boolean,
        Int32,
        Int64,
        Double,
        Bytes,
        Registered,
        Object,
        Array,
        Enum,
        SecureString,
        Decimal,
        DateTime,
        TimeSpan,
        Guid
    }

    /// <summary>
    /// Keyed by exact runtime type, since Write looks up value.GetType(). A derived type does not
    /// use its base type's handlers.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, (Action<object, Stream> Serialize, Func<Stream, object> Deserialize)> registeredTypes = new();

    /// <summary>
    /// Registers handlers for a type; returns false when the type already has them.
    /// </summary>
    public static bool TryRegisterType<T>(Action<T, Stream> serialize, Func<Stream, T> deserialize)
    {
        ArgumentNullException.ThrowIfNull(serialize);
        ArgumentNullException.ThrowIfNull(deserialize);
        // The typed delegates are wrapped into object-typed ones. TryAdd keeps the first
        // registration and returns false for later ones.
        return registeredTypes.TryAdd(typeof(T), ((v, s) => serialize((T)v, s), s => deserialize(s)!));
    }

    /// <summary>
    /// Lengths use 7-bit encoding: values 0 to 127 take one byte, and 300 takes two bytes, 0xAC
    /// then 0x02.
    /// </summary>
    public static void WriteLength(BinaryWriter writer, int length) => writer.Write7BitEncodedInt(length);
    public static int ReadLength(BinaryReader reader) => reader.Read7BitEncodedInt();

    /// <exception cref="NotSupportedException">The graph holds a value of a type that cannot be written.</exception>
    public static void Serialize(object? value, Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        // leaveOpen keeps the caller's stream usable, and disposing the writer flushes it.
        using var writer = new BinaryWriter(stream, PrivobexLib.UTF8Encoding, leaveOpen: true);
        Write(writer, value);
    }

    public static object? Deserialize(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        using var reader = new BinaryReader(stream, PrivobexLib.UTF8Encoding, leaveOpen: true);
        return Read(reader);
    }

    private static void Write(BinaryWriter writer, object? value)
    {
        // Only these exact types match, so values such as float or short fall through. Unless they
        // are registered, they end in NotSupportedException.
        switch (value)
        {
            case null:
                writer.Write((byte)Tag.Null);
                return;
            case string s:
                writer.Write((byte)Tag.String);
                // BinaryWriter prefixes the string with its UTF-8 byte count, 7-bit encoded.
                writer.Write(s);
                return;
            case bool b:
                writer.Write((byte)Tag.Boolean);
                writer.Write(b);
                return;
            case int i:
                writer.Write((byte)Tag.Int32);
                writer.Write(i);
                return;
            case long l:
                writer.Write((byte)Tag.Int64);
                writer.Write(l);
                return;
            case double d:
                writer.Write((byte)Tag.Double);
                writer.Write(d);
                return;
            case decimal m:
                writer.Write((byte)Tag.Decimal);
                writer.Write(m);
                return;
            case DateTime dt:
                writer.Write((byte)Tag.DateTime);
                // ToBinary keeps the DateTimeKind, which FromBinary restores.
                writer.Write(dt.ToBinary());
                return;
            case TimeSpan ts:
                writer.Write((byte)Tag.TimeSpan);
                writer.Write(ts.Ticks);
                return;
            case Guid g:
                writer.Write((byte)Tag.Guid);
                // A Guid is always 16 bytes, so no length is written; Read takes exactly 16.
                writer.Write(g.ToByteArray());
                return;
            case byte[] bytes:
                writer.Write((byte)Tag.Bytes);
                WriteLength(writer, bytes.Length);
                writer.Write(bytes);
                return;
            case SecureString ss:
                writer.Write((byte)Tag.SecureString);
                writer.Write(AH.Unprotect(ss)!);
                return;
            case Enum e:
                writer.Write((byte)Tag.Enum);
                writer.Write(GetTypeName(e.GetType()));
                // The value is widened to Int64 so any underlying type fits, and Enum.ToObject
                // converts it back.
                writer.Write(Convert.ToInt64(e));
                return;
        }

        var type = value.GetType();
        if (registeredTypes.TryGetValue(type, out var handlers))
        {
            writer.Write((byte)Tag.Registered);
            writer.Write(GetTypeName(type));
            writer.Flush();
            // The handler writes into its own buffer so the length can go first. On reading, the
            // handler gets a stream of exactly that payload and cannot read past it.
            using var buffer = new MemoryStream();
            handlers.Serialize(value, buffer);
            WriteLength(writer, (int)buffer.Length);
            // GetBuffer can be longer than the data, so only Length bytes are copied.
            writer.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
            return;
        }

        // Registered handlers are checked first and take precedence. A property container supplies
        // its own properties rather than having them reflected.
        if (value is ISlimSerializablePropertyContainer || type.IsDefined(typeof(SlimSerializableAttribute), true))
        {
            var properties = (value is ISlimSerializablePropertyContainer container ? container.GetProperties() : GetProperties(value)).ToList();

            writer.Write((byte)Tag.Object);
            writer.Write(GetTypeName(type));
            WriteLength(writer, properties.Count);
            foreach (var property in properties)
            {
                writer.Write(property.Name);
                // Each value carries its own tag, so the reader needs no knowledge of the property
                // types.
                Write(writer, property.Value);
            }
            return;
        }

        // Collections are checked after objects, so a [SlimSerializable] collection is written by
        // its properties.
        if (value is IEnumerable items)
        {
            // The items are collected first because their count is written before them.
            var list = items.Cast<object?>().ToList();
            writer.Write((byte)Tag.Array);
            writer.Write(GetTypeName(type));
            WriteLength(writer, list.Count);
            foreach (var item in list)
                Write(writer, item);
            return;
        }

        throw new NotSupportedException($"{type.FullName} cannot be serialized.");
    }

    private static object? Read(BinaryReader reader)
    {
        var tag = (Tag)reader.ReadByte();
        switch (tag)
        {
            case Tag.Null:
                return null;
            case Tag.String:
                return reader.ReadString();
            case Tag.Boolean:
                return reader.ReadBoolean();
            case Tag.Int32:
                return reader.ReadInt32();
            case Tag.Int64:
                return reader.ReadInt64();
            case Tag.Double:
                return reader.ReadDouble();
            case Tag.Decimal:
                return reader.ReadDecimal();
            case Tag.DateTime:
                return DateTime.FromBinary(reader.ReadInt64());
            case Tag.TimeSpan:
                return new TimeSpan(reader.ReadInt64());
            case Tag.Guid:
                return new Guid(reader.ReadBytes(16));
            case Tag.Bytes:
                return reader.ReadBytes(ReadLength(reader));
            case Tag.SecureString:
                return AH.CreateSecureString(reader.ReadString());
            case Tag.Enum:
                // ResolveType throws for names that cannot be found, so the type here is never
                // null.
                return Enum.ToObject(ResolveType(reader.ReadString()), reader.ReadInt64());
            case Tag.Registered:
            {
                var type = ResolveType(reader.ReadString());
                var data = reader.ReadBytes(ReadLength(reader));
                // The reading side must have registered the same type as the writer.
                if (!registeredTypes.TryGetValue(type, out var handlers))
                    throw new InvalidDataException($"{type.FullName} is not registered.");
                using var buffer = new MemoryStream(data);
                return handlers.Deserialize(buffer);
            }
            case Tag.Object:
            {
                var type = ResolveType(reader.ReadString());
                // The type is checked before any instance is made, so names read from the stream
                // only build attributed or container types.
                if (!typeof(ISlimSerializablePropertyContainer).IsAssignableFrom(type) && !type.IsDefined(typeof(SlimSerializableAttribute), true))
                    throw new InvalidDataException($"{type.FullName} is not serializable.");

                var count = ReadLength(reader);
                var properties = new List<SlimSerializedProperty>(count);
                for (int i = 0; i < count; i++)
                    properties.Add(new(reader.ReadString(), Read(reader)));

                var instance = Activator.CreateInstance(type, true)!;
                if (instance is ISlimSerializablePropertyContainer container)
                    container.SetProperties(properties);
                else
                    SetProperties(instance, properties);
                return instance;
            }
            case Tag.Array:
            {
                var type = ResolveType(reader.ReadString());
                var count = ReadLength(reader);
                // List<int> gives int, and a non-generic collection gives object.
                var itemType = type.IsArray ? type.GetElementType()! : type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
                var array = Array.CreateInstance(itemType, count);
                for (int i = 0; i < count; i++)
                    array.SetValue(Read(reader), i);
                // A non-array type must have a constructor that accepts the array, for example
                // List<int>(IEnumerable<int>), or this throws.
                return type.IsArray ? array : Activator.CreateInstance(type, array);
            }
            default:
                // Reached when the stream is out of step with the format, for example after a
                // truncated write or a tag from a newer format.
                throw new InvalidDataException($"Unknown tag {tag}.");
        }
    }

    /// <summary>
    /// Gets the values of an object's public read-write properties, which are what is written of it.
    /// </summary>
    internal static IEnumerable<SlimSerializedProperty> GetProperties(object instance)
    {
        // Properties are written in reflection order, which does not matter because SetProperties
        // matches them by name.
        foreach (var property in GetProperties(instance.GetType()))
            yield return new SlimSerializedProperty(property.Name, property.GetValue(instance));
    }
    /// <summary>
    /// Sets an object's public read-write properties from the values read; others are ignored.
    /// </summary>
    internal static void SetProperties(object instance, IEnumerable<SlimSerializedProperty> properties)
    {
        // Names match case-sensitively, and names the type lacks are ignored. A value that cannot
        // be assigned to the property's type makes SetValue throw.
        var byName = GetProperties(instance.GetType()).ToDictionary(p => p.Name);
        foreach (var property in properties)
        {
            if (byName.TryGetValue(property.Name, out var p))
                p.SetValue(instance, property.Value);
        }
    }

    private static IEnumerable<PropertyInfo> GetProperties(Type type)
    {
        return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);
    }

    /// <summary>
    /// The assembly-qualified name includes version, culture and public key token.
    /// </summary>
    private static string GetTypeName(Type type) => type.AssemblyQualifiedName!;

    /// <summary>
    /// Finds a type among the assemblies loaded in the process, whatever context loaded them.
    /// </summary>
    private static Type ResolveType(string name)
    {
        // The resolver maps each assembly name to an already loaded assembly whose name matches.
        // With throwOnError true, a name that cannot be resolved throws instead of returning null.
        return Type.GetType(
            name,
            assemblyName => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => AssemblyName.ReferenceMatchesDefinition(assemblyName, a.GetName())),
            null,
            true
        )!;
    }
}
