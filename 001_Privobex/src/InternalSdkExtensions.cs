using System;

namespace Privobex
{
    internal static class InternalSdkExtensions
    {
        /// <summary>
        /// Gets the inheritance depth of the specified type. This is the number of base classes that rae defined
        /// between <see cref="object"/> and <paramref name="type"/>.
        /// </summary>
        /// <param name="type">Type to get the inheritance depth for.</param>
        /// <returns>Number of base classes of the type; 0 if <paramref name="type"/> is <see cref="object"/>.</returns>
        public static int GetInheritanceDepth(this Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            // Counts every class between the type and object, so a class deriving directly from
            // object yields 1 and object itself yields 0.
            int depth = 0;
            var current = type.BaseType;

            // if current is null, we've reached object since it is the only type that does not extend any class
            while (current != null)
            {
                // Walks one step up per iteration; the loop stops once BaseType is null, which
                // happens only past object (or for interfaces, which report 0).
                current = current.BaseType;
                depth++;
            }

            return depth;
        }
    }
}
