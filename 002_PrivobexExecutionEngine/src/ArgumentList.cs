/*
 * Holds a fixed list of arguments that can be read by position or by name. The constructor copies
 * the input into an array, so changes made later to the source sequence do not show here. Lookup
 * by name is a linear scan that ignores case and returns the first match, so a duplicate name can
 * only be reached by position. A missing name gives null instead of an exception, and the
 * dictionary members ContainsKey and TryGetValue are built on that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.ExecutionEngine
{
    public sealed class ArgumentList : IReadOnlyList<ArgumentInfo>, IReadOnlyDictionary<string, ArgumentInfo>
    {
        private readonly ArgumentInfo[] arguments;

        public ArgumentList(IEnumerable<ArgumentInfo> arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");

            // ToArray enumerates the source once; a null source was already rejected above.
            this.arguments = arguments.ToArray();
        }

        public ArgumentInfo this[int index]
        {
            get { return arguments[index]; }
        }

        /// <summary>
        /// Example: with arguments "Path" and "path", both ["PATH"] and ["path"] return the first
        /// one; an unknown key returns null.
        /// </summary>
        public ArgumentInfo this[string key]
        {
            get 
            {
                foreach (var arg in arguments)
                {
                    if (string.Equals(arg.Name, key, StringComparison.OrdinalIgnoreCase))
                        return arg;
                }

                return null;
            }
        }

        public int Count
        {
            get { return this.arguments.Length; }
        }

        public IEnumerator<ArgumentInfo> GetEnumerator()
        {
            return ((IEnumerable<ArgumentInfo>)this.arguments).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        bool IReadOnlyDictionary<string, ArgumentInfo>.ContainsKey(string key)
        {
            return this[key] != null;
        }

        /// <summary>
        /// Names come in array order and can repeat, because duplicates are never removed.
        /// </summary>
        IEnumerable<string> IReadOnlyDictionary<string, ArgumentInfo>.Keys
        {
            get { return this.arguments.Select(a => a.Name); }
        }

        bool IReadOnlyDictionary<string, ArgumentInfo>.TryGetValue(string key, out ArgumentInfo value)
        {
            value = this[key];
            return value != null;
        }

        IEnumerable<ArgumentInfo> IReadOnlyDictionary<string, ArgumentInfo>.Values
        {
            get { return this; }
        }

        int IReadOnlyCollection<KeyValuePair<string, ArgumentInfo>>.Count
        {
            get { return Count; }
        }

        IEnumerator<KeyValuePair<string, ArgumentInfo>> IEnumerable<KeyValuePair<string, ArgumentInfo>>.GetEnumerator()
        {
            // Each pair's key is the argument's own Name, so duplicate names give duplicate keys.
            return this.arguments.Select(a => new KeyValuePair<string, ArgumentInfo>(a.Name, a)).GetEnumerator();            
        }
    }
}
