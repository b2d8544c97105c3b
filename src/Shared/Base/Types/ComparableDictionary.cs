using System.Collections.Generic;
using System.Linq;

namespace Shared.Base.Types
{
    /// <summary>
    /// A dictionary that equals another one with the same keys whose values are Equal.
    /// </summary>
    public class ComparableDictionary : Dictionary<string, object>
    {
        public ComparableDictionary()
        {
        }

        public ComparableDictionary(Dictionary<string, object> values) : base(values)
        {
        }

        public override bool Equals(object obj)
        {
            return obj is ComparableDictionary other && other.Count == Count &&
                   this.All(pair => other.TryGetValue(pair.Key, out var value) && Equals(pair.Value, value));
        }

        public override int GetHashCode()
        {
            return Count;
        }
    }
}
