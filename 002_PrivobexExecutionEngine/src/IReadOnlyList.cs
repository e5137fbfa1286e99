/*
 * A read-only collection that adds access by zero-based index; covariant in T.
 */
using System.Collections;
using System.Collections.Generic;

namespace Privobex.ExecutionEngine
{
    public interface IReadOnlyList<out T> : IReadOnlyCollection<T>, IEnumerable<T>, IEnumerable
    {
        T this[int index] { get; }
    }
}
