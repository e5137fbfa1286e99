/*
 * A read-only lookup by key that can also be enumerated as key/value pairs; ArgumentList
 * implements it with names that ignore case.
 */
using System.Collections;
using System.Collections.Generic;

namespace Privobex.ExecutionEngine
{
    public interface IReadOnlyDictionary<TKey, TValue> : IReadOnlyCollection<KeyValuePair<TKey, TValue>>, IEnumerable<KeyValuePair<TKey, TValue>>, IEnumerable
    {
        IEnumerable<TKey> Keys { get; }
        IEnumerable<TValue> Values { get; }

        TValue this[TKey key] { get; }

        bool ContainsKey(TKey key);
        bool TryGetValue(TKey key, out TValue value);
    }
}
