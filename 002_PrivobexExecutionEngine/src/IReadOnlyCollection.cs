/*
 * A read-only sequence that also reports its element count; covariant in T.
 */
using System.Collections;
using System.Collections.Generic;

namespace Privobex.ExecutionEngine
{
    public interface IReadOnlyCollection<out T> : IEnumerable<T>, IEnumerable
    {
        int Count { get; }
    }
}
