/*
 * UI site model serialized under camel-case keys. Name and connection state are fixed by the
 * constructor, while short name and entitlement count can be updated later. AreSitesEqual compares
 * whole lists of these sites.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.Vpn
{
    /// <summary>
    /// A site as the UI shows it.
    /// </summary>
    [DataContract]
    public class Site
    {
        [DataMember(Name = "name")]
        public string Name { get; }

        [DataMember(Name = "shortName")]
        public string ShortName { get; set; }

        [DataMember(Name = "entitlementCount")]
        public int EntitlementCount { get; set; }

        [DataMember(Name = "connected")]
        public bool Connected { get; }

        public Site(string name, bool connected)
        {
            Name = name;
            Connected = connected;
        }

        /// <summary>
        /// True when both lists hold equal sites in the same order.
        /// </summary>
        public static bool AreSitesEqual(List<Site> left, List<Site> right)
        {
            // Two null lists count as equal; one null list and one non-null list do not.
            if (left == null || right == null)
            {
                return left == right;
            }

            if (left.Count != right.Count)
            {
                return false;
            }

            // Items are compared index by index on all four fields, so [A, B] and [B, A] differ; a
            // null element in either list throws NullReferenceException.
            for (var i = 0; i < left.Count; i++)
            {
                if (left[i].Name != right[i].Name || left[i].ShortName != right[i].ShortName ||
                    left[i].EntitlementCount != right[i].EntitlementCount || left[i].Connected != right[i].Connected)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
