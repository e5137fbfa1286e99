/*
 * Wraps a list of runtime values behind one lock, so each read, write and bulk operation runs
 * whole while other threads use the same vector. Enumeration and equality work on copies taken
 * under the lock.
 */
using System.Collections;

namespace Privobex.ExecutionEngine;

/// <summary>
/// The list behind a vector value. Reading or writing past the end throws
/// <see cref="IndexOutOfRangeException"/>, except that writing at the end appends.
/// </summary>
internal sealed class RuntimeListValue : IList<RuntimeValue>, IReadOnlyList<RuntimeValue>, IEquatable<RuntimeListValue>
{
    private readonly List<RuntimeValue> items;
    private readonly object syncLock = new();

    /// <summary>
    /// The values are copied into a new list, so later changes to the source do not reach this one.
    /// </summary>
    public RuntimeListValue(IEnumerable<RuntimeValue> values) => this.items = [.. values];

    public RuntimeValue this[int index]
    {
        get
        {
            lock (this.syncLock)
            {
                if (index < 0 || index >= this.items.Count)
                    throw new IndexOutOfRangeException();
                return this.items[index];
            }
        }
        set
        {
            lock (this.syncLock)
            {
                // Writing at index Count appends. For a list of 2 items, setting index 2 adds a
                // third, while index 3 or -1 throws.
                if (index == this.items.Count)
                    this.items.Add(value);
                else if (index < 0 || index > this.items.Count)
                    throw new IndexOutOfRangeException();
                else
                    this.items[index] = value;
            }
        }
    }

    public int Count
    {
        get
        {
            lock (this.syncLock)
                return this.items.Count;
        }
    }
    bool ICollection<RuntimeValue>.IsReadOnly => false;

    public void Add(RuntimeValue item)
    {
        lock (this.syncLock)
            this.items.Add(item);
    }
    public void Clear()
    {
        lock (this.syncLock)
            this.items.Clear();
    }
    public bool Contains(RuntimeValue item)
    {
        lock (this.syncLock)
            return this.items.Contains(item);
    }
    public void CopyTo(RuntimeValue[] array, int arrayIndex)
    {
        lock (this.syncLock)
            this.items.CopyTo(array, arrayIndex);
    }
    public int IndexOf(RuntimeValue item)
    {
        lock (this.syncLock)
            return this.items.IndexOf(item);
    }
    public void Insert(int index, RuntimeValue item)
    {
        // Insert and RemoveAt leave range checks to List, which throws ArgumentOutOfRangeException
        // rather than IndexOutOfRangeException.
        lock (this.syncLock)
            this.items.Insert(index, item);
    }
    public bool Remove(RuntimeValue item)
    {
        lock (this.syncLock)
            return this.items.Remove(item);
    }
    public void RemoveAt(int index)
    {
        lock (this.syncLock)
            this.items.RemoveAt(index);
    }

    /// <summary>
    /// Enumerates a snapshot, so writes made meanwhile neither show up nor break the enumeration.
    /// </summary>
    public IEnumerator<RuntimeValue> GetEnumerator()
    {
        lock (this.syncLock)
            return this.items.ToList().GetEnumerator();
    }
    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

    public bool Equals(RuntimeListValue? other)
    {
        if (ReferenceEquals(this, other))
            return true;
        if (other == null)
            return false;

        // SequenceEqual enumerates snapshots of both lists, taking each lock in turn and not both
        // at once, and compares items with RuntimeValue equality.
        return this.SequenceEqual(other);
    }
    public override bool Equals(object? obj) => this.Equals(obj as RuntimeListValue);
    /// <summary>
    /// The hash is constant because the contents can change, and equal lists must hash alike
    /// whatever they hold.
    /// </summary>
    public override int GetHashCode() => 0;
    /// <summary>
    /// Items are joined by their own ToString, which writes nested vectors the same way, giving
    /// @(a, @(b, c)).
    /// </summary>
    public override string ToString() => "@(" + string.Join(", ", this) + ")";
}
