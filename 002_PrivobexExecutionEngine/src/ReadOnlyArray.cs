using System.Collections;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Read-only view of an array that cannot be cast back to the array.
/// </summary>
internal sealed class ReadOnlyArray<T>(T[] items) : IReadOnlyList<T>
{
    public T this[int index] => items[index];
    public int Count => items.Length;
    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
}
