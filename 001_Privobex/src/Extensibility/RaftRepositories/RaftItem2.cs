using System;
using System.IO;

namespace Privobex.Extensibility.RaftRepositories
{
    /// <summary>
    /// Provides access to information about an Raft item in a repository.
    /// </summary>
    [AppliesTo(PrivobexProduct.BuildMaster | PrivobexProduct.Otter)]
    public abstract class RaftItem2 : IEquatable<RaftItem2>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RaftItem2"/> class.
        /// </summary>
        /// <param name="type">Raft type.</param>
        /// <param name="name">Name of the Raft item.</param>
        protected RaftItem2(RaftItemType type, string name)
        {
            // Null and empty names are both rejected. ItemName is therefore never null or empty.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            this.ItemType = type;
            this.ItemName = name;
        }

        /// <summary>
        /// Equates two <see cref="RaftItem2"/> instances based on the ToString() value.
        /// </summary>
        /// <param name="item1">The first <see cref="RaftItem2"/> instance.</param>
        /// <param name="item2">The second <see cref="RaftItem2"/> instance.</param>
        /// <returns>True if the items are the same; otherwise, false.</returns>
        public static bool operator ==(RaftItem2 item1, RaftItem2 item2) => Equals(item1, item2);
        /// <summary>
        /// Compares two <see cref="RaftItem2"/> instances based on the ToString() value.
        /// </summary>
        /// <param name="item1">The first <see cref="RaftItem2"/> instance.</param>
        /// <param name="item2">The second <see cref="RaftItem2"/> instance.</param>
        /// <returns>True if the items are not the same; otherwise, false.</returns>
        public static bool operator !=(RaftItem2 item1, RaftItem2 item2) => !Equals(item1, item2);

        /// <summary>
        /// Gets the <see cref="RaftItemType"/> for this raft item.
        /// </summary>
        public RaftItemType ItemType { get; }
        /// <summary>
        /// Gets name of the RaftItem.
        /// </summary>
        public string ItemName { get; }
        /// <summary>
        /// Gets the modification date for the item.
        /// </summary>
        public abstract DateTimeOffset LastWriteTime { get; }
        /// <summary>
        /// Gets the version associated with the item.
        /// </summary>
        public virtual string ItemVersion => null;
        /// <summary>
        /// Gets the user who last modified the item.
        /// </summary>
        public virtual string ModifiedByUser => null;
        public abstract long? ItemSize { get; }

        /// <summary>
        /// Identity is type plus name, with names compared ignoring case. Write time, version,
        /// user, size and content are ignored, so "Deploy.ps1" and "deploy.ps1" of the same type
        /// are equal.
        /// </summary>
        public static bool Equals(RaftItem2 item1, RaftItem2 item2)
        {
            // Casts to object so that these checks do not recurse into the overloaded == operator.
            if ((object)item1 == (object)item2)
                return true;
            if ((object)item1 == null || (object)item2 == null)
                return false;

            return item1.ItemType == item2.ItemType && string.Equals(item1.ItemName, item2.ItemName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the bytes for the item.
        /// </summary>
        public abstract byte[] ReadAllBytes();
        /// <summary>
        /// Gets the text for the item.
        /// </summary>
        public abstract string ReadAllText();
        /// <summary>
        /// Gets a Stream for reading the item content.
        /// </summary>
        /// <returns>Stream for reading the item content.</returns>
        public abstract Stream OpenRead();
        /// <summary>
        /// Gets a TextReader for reading the item content.
        /// </summary>
        /// <returns>TextReader for reading the item content.</returns>
        public abstract TextReader OpenTextReader();

        public bool Equals(RaftItem2 other) => Equals(this, other);
        /// <summary>
        /// Any object that is not a RaftItem2 becomes null here and compares unequal.
        /// </summary>
        public override bool Equals(object obj) => Equals(this, obj as RaftItem2);
        /// <summary>
        /// Hashes the name case-insensitively to stay consistent with Equals, which ignores case.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(this.ItemType, StringComparer.OrdinalIgnoreCase.GetHashCode(this.ItemName ?? string.Empty));
    }
}
