using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Utility
{
    /// <summary>
    /// Reads parts of a distinguished name such as "CN=dev1,CN=alice,OU=prov".
    /// </summary>
    public static class DistinguishedNameParsing
    {
        /// <summary>
        /// Returns the values of all CN parts in the order they appear; null or empty input gives
        /// an empty list.
        /// </summary>
        public static List<string> GetCns(string distinguishedName)
        {
            return (distinguishedName ?? "").Split(',')
                .Select(part => part.Trim())
                .Where(part => part.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
                .Select(part => part.Substring(3).Trim())
                .ToList();
        }
    }
}
