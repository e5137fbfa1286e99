using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.Installer
{
    /// <summary>
    /// Wraps an existing set and throws an exception if any modifications are attempted.
    /// </summary>
    /// <typeparam name="T">Type of item in the set.</typeparam>
    public sealed class ReadOnlySet<T> : ISet<T>
    {
        /// <summary>
        /// Either the caller's own set, which changes if the caller changes it, or a private
        /// HashSet copy.
        /// </summary>
        private readonly ISet<T> wrappedSet;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlySet{T}"/> class.
        /// </summary>
        /// <param name="set">Set to wrap.</param>
        /// <exception cref="ArgumentNullException"><paramref name="set"/> is null.</exception>
        public ReadOnlySet(ISet<T> set)
        {
            this.wrappedSet = set ?? throw new ArgumentNullException(nameof(set));
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlySet{T}"/> class.
        /// </summary>
        /// <param name="collection">Collection to wrap.</param>
        /// <exception cref="ArgumentNullException"><paramref name="collection"/> is null.</exception>
        public ReadOnlySet(IEnumerable<T> collection)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));

            // Copies with the default comparer, and duplicates collapse into one.
            this.wrappedSet = new HashSet<T>(collection);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlySet{T}"/> class.
        /// </summary>
        /// <param name="collection">Collection to wrap.</param>
        /// <param name="comparer">Comparer.</param>
        /// <exception cref="ArgumentNullException"><paramref name="collection"/> is null.
        /// -or-
        /// <paramref name="comparer"/> is null.</exception>
        public ReadOnlySet(IEnumerable<T> collection, IEqualityComparer<T> comparer)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));
            if (comparer == null)
                throw new ArgumentNullException(nameof(comparer));

            this.wrappedSet = new HashSet<T>(collection, comparer);
        }

        public int Count => this.wrappedSet.Count;
        /// <summary>
        /// Reported through ICollection, which lets callers check for read-only before trying to
        /// modify.
        /// </summary>
        bool ICollection<T>.IsReadOnly => true;

        public bool IsProperSubsetOf(IEnumerable<T> other) => this.wrappedSet.IsProperSubsetOf(other);
        public bool IsProperSupersetOf(IEnumerable<T> other) => this.wrappedSet.IsProperSupersetOf(other);
        public bool IsSubsetOf(IEnumerable<T> other) => this.wrappedSet.IsSubsetOf(other);
        public bool IsSupersetOf(IEnumerable<T> other) => this.wrappedSet.IsSupersetOf(other);
        public bool Overlaps(IEnumerable<T> other) => this.wrappedSet.Overlaps(other);
        public bool SetEquals(IEnumerable<T> other) => this.wrappedSet.SetEquals(other);

        public bool Contains(T item) => this.wrappedSet.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => this.wrappedSet.CopyTo(array, arrayIndex);
        /// <summary>
        /// The enumerator comes from the wrapped set, so changes to a caller-supplied set during
        /// enumeration follow that set's rules.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => this.wrappedSet.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        #region Unsupported

        /// <summary>
        /// Every mutating member is an explicit interface implementation that throws, so the class
        /// itself has no public way to modify the set.
        /// </summary>
        bool ISet<T>.Add(T item)
        {
            throw new NotSupportedException();
        }
        void ISet<T>.ExceptWith(IEnumerable<T> other)
        {
            throw new NotSupportedException();
        }
        void ISet<T>.IntersectWith(IEnumerable<T> other)
        {
            throw new NotSupportedException();
        }
        void ISet<T>.SymmetricExceptWith(IEnumerable<T> other)
        {
            throw new NotSupportedException();
        }
        void ISet<T>.UnionWith(IEnumerable<T> other)
        {
            throw new NotSupportedException();
        }
        void ICollection<T>.Add(T item)
        {
            throw new NotSupportedException();
        }
        void ICollection<T>.Clear()
        {
            throw new NotSupportedException();
        }
        bool ICollection<T>.Remove(T item)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
