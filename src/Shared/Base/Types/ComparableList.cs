using System.Collections.Generic;
using System.Linq;

namespace Shared.Base.Types
{
    /// <summary>
    /// A string list that equals another one holding the same items in the same order.
    /// </summary>
    public class ComparableList : List<string>
    {
        public ComparableList()
        {
        }

        public ComparableList(List<string> values) : base(values)
        {
        }

        public override bool Equals(object obj)
        {
            return obj is ComparableList other && this.SequenceEqual(other);
        }

        public override int GetHashCode()
        {
            return Count;
        }
    }
}
