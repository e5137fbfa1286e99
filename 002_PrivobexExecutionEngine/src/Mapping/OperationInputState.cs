/*
 * Collects the positional and named input values of an operation and reduces them to a SHA-1 hash.
 * The same inputs give the same bytes no matter in which order named values were added. Callers
 * add values while mapping, call ComputeHash, and can Clear the object to reuse it.
 */
using System.Security.Cryptography;
using System.Text;

#nullable enable

namespace Privobex.ExecutionEngine.Mapping;

public sealed class OperationInputState
{
    /// <summary>
    /// Sorted so that named values are always written in key order.
    /// </summary>
    private readonly SortedDictionary<string, RuntimeValue> properties = [];
    private readonly List<RuntimeValue> positional = [];

    public void AddProperty(string name, RuntimeValue value)
    {
        // A repeated name replaces the earlier value rather than adding a second one.
        ArgumentException.ThrowIfNullOrEmpty(name, nameof(name));
        this.properties[name] = value;
    }

    public void AddPositional(RuntimeValue value) => this.positional.Add(value);

    /// <summary>
    /// Positional values are written first, in the order they were added, followed by the sorted
    /// named values.
    /// </summary>
    public byte[] ComputeHash()
    {
        using var memstr = new MemoryStream();
        // Disposing the writer flushes it, and leaveOpen keeps the stream usable, so it can be
        // rewound and read afterwards.
        using (var writer = new BinaryWriter(memstr, new UTF8Encoding(false), leaveOpen: true))
        {
            foreach (var value in this.positional)
            {
                WriteValue(writer, value);
            }
            WriteDictionary(writer, this.properties);
        }
        memstr.Position = 0;

        using var alg = SHA1.Create();
        return alg.ComputeHash(memstr);
    }

    public void Clear()
    {
        this.properties.Clear();
        this.positional.Clear();
    }

    private static void WriteValue(BinaryWriter writer, RuntimeValue value)
    {
        // Writing the type byte first keeps values of different kinds apart even when their
        // content bytes match, and a count before the items of a vector or map marks where they
        // end.
        writer.Write((byte)value.ValueType);
        if (value.ValueType == RuntimeValueType.Scalar)
        {
            // The string is written with a length prefix, so adjacent strings cannot run together.
            writer.Write(value.AsString());
        }
        else if(value.ValueType == RuntimeValueType.Vector)
        {
            var items = value.AsEnumerable()!.ToList();
            writer.Write(items.Count);
            foreach (var v in items)
            {
                WriteValue(writer, v);
            }
        }
        else
        {
            // Map entries are copied into a sorted dictionary so that the order of keys never
            // affects the hash.
            WriteDictionary(writer, new(value.AsDictionary()));
        }

    }
    private static void WriteDictionary(BinaryWriter writer, SortedDictionary<string, RuntimeValue> dictionary)
    {
        writer.Write(dictionary.Count);
        foreach (var kvp in dictionary)
        {
            writer.Write(kvp.Key);
            WriteValue(writer, kvp.Value);
        }
    }
}
