/*
 * Immutable record of a named item of a given type, with its write time and optional author, size
 * and version. The shorter constructors fill the missing values with null and pass everything to
 * the six-argument one, which validates the name. Equality, the operators and hashing all use only
 * type and name, so items differing in time, author, size or version compare equal. The attributes
 * make any use a compile error and hide the class from editor listings.
 */
using System;
using System.ComponentModel;

namespace Privobex.Extensibility.RaftRepositories
{
    [Obsolete("This class has been deprecated in favor of RaftItem2.", true)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class RaftItem : IEquatable<RaftItem>
    {
        public RaftItem(RaftItemType type, string name, DateTimeOffset lastWriteTime)
            : this(type, name, lastWriteTime, null, null, null)
        {
        }
        public RaftItem(RaftItemType type, string name, DateTimeOffset lastWriteTime, string modifiedByUser)
            : this(type, name, lastWriteTime, modifiedByUser, null, null)
        {
        }
        public RaftItem(RaftItemType type, string name, DateTimeOffset lastWriteTime, string modifiedByUser, long? itemSize)
            : this(type, name, lastWriteTime, modifiedByUser, itemSize, null)
        {
        }
        public RaftItem(RaftItemType type, string name, DateTimeOffset lastWriteTime, string modifiedByUser, long? itemSize, string itemVersion)
        {
            // Empty names also throw ArgumentNullException; this guarantees GetHashCode can call
            // ItemName.GetHashCode without a null reference.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            this.ItemType = type;
            this.ItemName = name;
            this.LastWriteTime = lastWriteTime;
            this.ItemVersion = itemVersion;
            this.ModifiedByUser = modifiedByUser;
            this.ItemSize = itemSize;
        }

        public RaftItemType ItemType { get; }
        public string ItemName { get; }
        public DateTimeOffset LastWriteTime { get; }
        public string ItemVersion { get; }
        public string ModifiedByUser { get; }
        public long? ItemSize { get; }

        public static bool operator ==(RaftItem item1, RaftItem item2)
        {
            return Equals(item1, item2);
        }
        public static bool operator !=(RaftItem item1, RaftItem item2)
        {
            return !Equals(item1, item2);
        }
        public static bool Equals(RaftItem item1, RaftItem item2)
        {
            // The object casts compare references without recursing into the overloaded ==
            // operator; identical references, including two nulls, are equal.
            if ((object)item1 == (object)item2)
                return true;
            if ((object)item1 == null || (object)item2 == null)
                return false;

            // String == is ordinal and case-sensitive, so names "a" and "A" make unequal items.
            return (item1.ItemType == item2.ItemType) && (item1.ItemName == item2.ItemName);
        }
        public bool Equals(RaftItem other)
        {
            return Equals(this, other);
        }
        public override bool Equals(object obj)
        {
            // Any argument that is not a RaftItem becomes null through the as cast, which yields
            // false.
            return Equals(this, obj as RaftItem);
        }
        public override int GetHashCode()
        {
            // XOR of the same two fields Equals compares keeps equal items hashing alike.
            return this.ItemType.GetHashCode() ^ this.ItemName.GetHashCode();
        }
    }
}
