using System.Collections.Generic;
using System.Linq;

namespace Shared.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Formats items as "[a, b, c]" (null items as "null"); a null sequence gives "null".
        /// </summary>
        public static string ToArrayString<T>(this IEnumerable<T> items)
        {
            if (items == null)
            {
                return "null";
            }

            return "[" + string.Join(", ", items.Select(item => item?.ToString() ?? "null")) + "]";
        }
    }
}
