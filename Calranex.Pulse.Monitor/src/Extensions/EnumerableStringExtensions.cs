/*
 * Joins a sequence of strings with ", " between the items.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Calranex.Pulse.Extensions
{
    public static class EnumerableStringExtensions
    {
        public static string ToCommaSeparatedString(this IEnumerable<string> source)
        {
            StringBuilder builder = new StringBuilder();
            // Copying to an array gives an indexed length, so the separator goes only between
            // items: {"a","b"} gives "a, b", one item gives just that item, and none gives "".
            string[] sourceArray = source.ToArray();
            for (int i = 0; i < sourceArray.Length; i++)
            {
                if (i > 0)
                {
                    builder.Append(", ");
                }
                builder.Append(sourceArray[i]);
            }

            return builder.ToString();
        }
    }
}
