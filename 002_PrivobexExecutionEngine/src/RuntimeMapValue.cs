/*
 * Holds a string-keyed map of runtime values behind one private lock, so each read, write and
 * snapshot runs as a single step on the inner dictionary. Lookups build on the nullable
 * TryGetValue, which the indexer and both interface TryGetValue forms call. Every write, including
 * both Add forms, ends in SetValue, which overwrites an existing key. Keys, Values and enumeration
 * return copies taken under the lock, so callers iterate without holding it and see no later
 * changes. Equality compares contents entry by entry, and ToString prints at most five entries.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Represents a map containing names and expression values.
/// </summary>
/// <param name="map">The map models the RuntimeMapValue.</param>
internal sealed class RuntimeMapValue(IDictionary<string, RuntimeValue>? map) : IDictionary<string, RuntimeValue>,  IReadOnlyDictionary<string, RuntimeValue>, IEquatable<RuntimeMapValue>
{
    /// <summary>
    /// The input is copied, keeping a dictionary's key comparer, so later changes to the caller's
    /// dictionary never reach this map; a null input gives an empty map.
    /// </summary>
    readonly Dictionary<string, RuntimeValue> map = map != null ? new(map, (map as Dictionary<string, RuntimeValue>)?.Comparer) : [];
    /// <summary>
    /// Every member that touches the map takes this lock, and because it is private no other object
    /// can lock on it.
    /// </summary>
    readonly object syncLock = new();

    public RuntimeValue this[string key]
    {
        // A null key and a missing key both end in KeyNotFoundException here, because TryGetValue
        // returns null for either.
        get => this.TryGetValue(key) ?? throw new KeyNotFoundException();
        set => this.SetValue(key, value);
    }

    public int Count
    {
        get
        {
            lock (this.syncLock)
            {
                return this.map.Count;
            }
        }
    }

    bool ICollection<KeyValuePair<string, RuntimeValue>>.IsReadOnly => false;
    ICollection<string> IDictionary<string, RuntimeValue>.Keys 
    { 
        get
        {
            lock (this.syncLock)
            {
                // The list is sized with SetCount and then filled through its span, which gives
                // the caller a detached copy that can be changed without touching this map.
                var keys = this.map.Keys;
                var count = keys.Count;
                var result = new List<string>(count);
                CollectionsMarshal.SetCount(result, count);
                var span = CollectionsMarshal.AsSpan(result);

                var index = 0;
                foreach (var k in keys)
                    span[index++] = k;

                return result;
            }
        }
    }

    ICollection<RuntimeValue> IDictionary<string, RuntimeValue>.Values 
    { 
        get
        {
            lock (this.syncLock)
            {
                // Like the Keys copy above, this list is detached from the map, and changes to it
                // never reach the stored values.
                var keys = this.map.Values;
                var count = keys.Count;
                var result = new List<RuntimeValue>(count);
                CollectionsMarshal.SetCount(result, count);
                var span = CollectionsMarshal.AsSpan(result);

                var index = 0;
                foreach (var k in keys)
                    span[index++] = k;

                return result;
            }
        }
    }

    IEnumerable<string> IReadOnlyDictionary<string, RuntimeValue>.Keys 
    {
        get
        {
            lock (this.syncLock)
            {
                var keys = this.map.Keys;
                var index = 0;

                // The keys are copied into a fresh array while the lock is held, so the read-only
                // result stays fixed after later writes.
                var result = new string[keys.Count];
                foreach (var k in keys)
                    result[index++] = k;

                return new ReadOnlyArray<string>(result);
            }
        }
    }

    IEnumerable<RuntimeValue> IReadOnlyDictionary<string, RuntimeValue>.Values 
    {
        get
        {
            lock (this.syncLock)
            {
                var values = this.map.Values;
                var index = 0;

                var result = new RuntimeValue[values.Count];
                foreach (var v in values)
                    result[index++] = v;

                return new ReadOnlyArray<RuntimeValue>(result);
            }
        }
    }

    /// <summary>
    /// Tries to get the value associated with the specified key or null if the key doesn't exist.
    /// </summary>
    /// <param name="key">The key to locate.</param>
    /// <returns>The value associated with the specified key, or null is the key doesn't exist.</returns>
    public RuntimeValue? TryGetValue(string? key)
    {
        // A null key is answered here before it reaches Dictionary, which would throw
        // ArgumentNullException for it.
        if (key is null)
            return null;

        lock (this.syncLock)
        {
            if (this.map.TryGetValue(key, out var value))
                return value;
        }

        return null;
    }

    /// <summary>
    /// Clears the map.
    /// </summary>
    public void Clear()
    {
        lock (this.syncLock)
        {
            this.map.Clear();
        }
    }

    public bool ContainsKey(string key)
    {
        lock (this.syncLock)
        {
            return this.map.ContainsKey(key);
        }
    }

    public IEnumerator<KeyValuePair<string, RuntimeValue>> GetEnumerator()
    {
        lock (this.syncLock)
        {
            // ToList takes a snapshot under the lock, and the enumerator walks that copy. The lock
            // is released before iteration, and writes made during a foreach neither throw nor
            // show up in it.
            return this.map.ToList().AsReadOnly().GetEnumerator();
        }
    }

    /// <summary>
    /// Removes the specified key.
    /// </summary>
    /// <param name="key">The key to remove.</param>
    /// <returns>True is the key is removed.</returns>
    public bool Remove(string key)
    {
        lock (this.syncLock)
        {
            return this.map.Remove(key);
        }
    }

    public bool Equals(RuntimeMapValue? other)
    {
        if (this == other)
            return true;

        if (other == null)
            return false;

        // The other map is copied under its own lock before this one is taken, so two threads
        // comparing the same maps in opposite order never wait on each other.
        Dictionary<string, RuntimeValue> otherMap;
        lock (other.syncLock)
            otherMap = new(other.map, other.map.Comparer);

        lock (this.syncLock)
        {
            // Example: {a:1, b:2} against {a:1, c:2} passes the count check, but b is not found in
            // the other copy, so the result is false. Lookups use the other map's comparer, so a
            // case-insensitive other map can match keys that differ only in case.
            if (this.map.Count != otherMap.Count)
                return false;

            foreach (var item in this.map)
            {
                if (otherMap.TryGetValue(item.Key, out var rhsValue) && item.Value.Equals(rhsValue))
                    continue;

                return false;
            }

            return true;
        }
    }

    public override bool Equals(object? obj) => this.Equals(obj as RuntimeMapValue);
    /// <summary>
    /// Every map returns the same hash, so hash-based collections fall back to Equals. A map's hash
    /// also never changes when its contents change.
    /// </summary>
    public override int GetHashCode() => 0;

    public override string ToString()
    {
        lock (this.syncLock)
        {
            const int itemsToPrint = 5;

            var builder = new StringBuilder();
            builder.Append("%(");
            var count = 0;

            foreach (var item in this.map)
            {
                count++;
                // Example with seven entries: five are printed as "key: value, ", the sixth pass
                // appends "...", and the result reads "%(k1: v1, ..., k5: v5, ...)" with the last
                // comma kept.
                if (count > itemsToPrint)
                {
                    builder.Append("...");
                    break;
                }
                else
                {
                    builder.Append(item.Key);
                    builder.Append(": ");
                    builder.Append(item.Value.ToString());
                    builder.Append(", ");
                }
            }

            // The trailing ", " is trimmed only when one to five entries were printed. An empty
            // map gives "%()", and an elided map keeps its ", ...".
            if (count > 0 && count <= itemsToPrint)
                builder.Length -= 2;

            builder.Append(')');

            return builder.ToString();
        }
    }

    private void SetValue(string key, RuntimeValue value)
    {
        // A null key is rejected before the lock is taken.
        ArgumentNullException.ThrowIfNull(key);

        lock (this.syncLock)
        {
            // Assigning through the indexer adds or overwrites, so both Add forms below replace a
            // duplicate key instead of throwing as Dictionary.Add does.
            this.map[key] = value;
            return;
        }
    }

    void ICollection<KeyValuePair<string, RuntimeValue>>.Add(KeyValuePair<string, RuntimeValue> item) => this.SetValue(item.Key, item.Value);
    void IDictionary<string, RuntimeValue>.Add(string key, RuntimeValue value) => this.SetValue(key, value);

    bool ICollection<KeyValuePair<string, RuntimeValue>>.Contains(KeyValuePair<string, RuntimeValue> item)
    {
        lock (this.syncLock)
        {
            // A pair matches only when the key is present and the stored value equals the given
            // one under the default value comparer.
            return ((IDictionary<string, RuntimeValue>)this.map).Contains(item);
        }
    }
    void ICollection<KeyValuePair<string, RuntimeValue>>.CopyTo(KeyValuePair<string, RuntimeValue>[] array, int arrayIndex)
    {
        lock (this.syncLock)
        {
            ((IDictionary<string, RuntimeValue>)this.map).CopyTo(array, arrayIndex);
        }
    }
    bool ICollection<KeyValuePair<string, RuntimeValue>>.Remove(KeyValuePair<string, RuntimeValue> item)
    {
        lock (this.syncLock)
        {
            // The entry is removed only when both the key and its stored value match the given
            // pair.
            return ((IDictionary<string, RuntimeValue>)this.map).Remove(item);
        }
    }
    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

    bool IDictionary<string, RuntimeValue>.TryGetValue(string key, [MaybeNullWhen(false)] out RuntimeValue value)
    {
        var item = this.TryGetValue(key);
        // RuntimeValue? is a nullable struct here, so HasValue tells a found entry from a missing
        // or null key. In the missing case, value is set to default and false is returned.
        if (item.HasValue)
        {
            value = item.Value;
            return true;
        }
        value = default!;
        return false;
    }

    bool IReadOnlyDictionary<string, RuntimeValue>.TryGetValue(string key, [MaybeNullWhen(false)] out RuntimeValue value)
    {
        var item = this.TryGetValue(key);
        // This is the same adaptation as the IDictionary form, kept separate because each
        // interface needs its own explicit implementation.
        if (item.HasValue)
        {
            value = item.Value;
            return true;
        }
        value = default!;
        return false;
    }
}
