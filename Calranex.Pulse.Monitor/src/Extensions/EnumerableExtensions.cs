using System;
using System.Collections.Generic;

namespace Calranex.Pulse.Extensions
{
    /// <summary>
    /// Some custom extenstion methods to make our life simpler.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Executes an action against each item in an enumeration.
        /// </summary>
        /// <typeparam name="T">Type of items in the enumeration.</typeparam>
        /// <param name="source">Enumeration to process.</param>
        /// <param name="action">Action to execute on each item.</param>
        /// <returns>The original enumeration for chaining.</returns>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // Runs eagerly and throws on a null source. The same source is returned, so a lazy
            // sequence is enumerated again by any chained call.
            foreach (T item in source)
            {
                action(item);
            }

            return source;
        }
    }
}
