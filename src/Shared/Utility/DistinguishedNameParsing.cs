using System;
using System.Collections.Generic;
using System.Text;

namespace Shared.Utility
{
    /// <summary>
    /// Reads parts of an X.500 distinguished name such as "CN=dev1,CN=alice,OU=prov".
    /// </summary>
    public static class DistinguishedNameParsing
    {
        /// <summary>
        /// Returns the values of all CN parts in the order they appear. Null or empty input gives
        /// an empty list. Escaped characters ("\,") and quoted values are honoured.
        /// </summary>
        public static List<string> GetCns(string distinguishedName)
        {
            var cns = new List<string>();
            if (string.IsNullOrEmpty(distinguishedName))
            {
                return cns;
            }

            foreach (var part in SplitParts(distinguishedName))
            {
                var separator = part.Key.IndexOf('=');
                if (separator < 0)
                {
                    continue;
                }

                var attribute = part.Key.Substring(0, separator).Trim();
                if (string.Equals(attribute, "CN", StringComparison.OrdinalIgnoreCase))
                {
                    cns.Add(part.Value);
                }
            }

            return cns;
        }

        /// <summary>
        /// Splits the name at unescaped separators (',', ';', '+'). Each entry holds the raw
        /// "attribute=" text as key and the unescaped, trimmed value.
        /// </summary>
        private static List<KeyValuePair<string, string>> SplitParts(string distinguishedName)
        {
            var parts = new List<KeyValuePair<string, string>>();
            var attribute = new StringBuilder();
            var value = new StringBuilder();
            var inValue = false;
            var inQuotes = false;
            // Trailing spaces that came from escapes ("\ ") are kept when trimming.
            var keptLength = 0;

            for (var i = 0; i < distinguishedName.Length; i++)
            {
                var c = distinguishedName[i];
                if (!inValue)
                {
                    if (c == ',' || c == ';' || c == '+')
                    {
                        attribute.Clear();
                        continue;
                    }

                    attribute.Append(c);
                    if (c == '=')
                    {
                        inValue = true;
                        value.Clear();
                        keptLength = 0;
                    }
                    continue;
                }

                if (c == '\\' && i + 1 < distinguishedName.Length)
                {
                    i++;
                    value.Append(distinguishedName[i]);
                    keptLength = value.Length;
                }
                else if (c == '"')
                {
                    inQuotes = !inQuotes;
                }
                else if (!inQuotes && (c == ',' || c == ';' || c == '+'))
                {
                    parts.Add(new KeyValuePair<string, string>(attribute.ToString(), TrimValue(value, keptLength)));
                    attribute.Clear();
                    inValue = false;
                }
                else
                {
                    if (inQuotes || c != ' ')
                    {
                        keptLength = value.Length + 1;
                    }
                    value.Append(c);
                }
            }

            if (inValue)
            {
                parts.Add(new KeyValuePair<string, string>(attribute.ToString(), TrimValue(value, keptLength)));
            }

            return parts;
        }

        private static string TrimValue(StringBuilder value, int keptLength)
        {
            var text = value.ToString(0, keptLength);
            return text.TrimStart(' ');
        }
    }
}
