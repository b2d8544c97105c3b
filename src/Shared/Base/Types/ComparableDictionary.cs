using System.Collections.Generic;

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

        public ComparableDictionary(Dictionary<string, object> values)
            : base(values ?? new Dictionary<string, object>())
        {
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var other = obj as ComparableDictionary;
            if (other == null || other.Count != Count)
            {
                return false;
            }

            foreach (var pair in this)
            {
                if (!other.TryGetValue(pair.Key, out var otherValue) || !Equals(pair.Value, otherValue))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Order-independent, as the entries of a dictionary have no order.
                var hash = 0;
                foreach (var pair in this)
                {
                    hash += (pair.Key.GetHashCode() * 397) ^ (pair.Value?.GetHashCode() ?? 0);
                }
                return hash;
            }
        }
    }
}
