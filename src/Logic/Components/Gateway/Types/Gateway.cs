/*
 * Immutable value type for a gateway entry, serialized as id, address, protocol and weight, with
 * value equality over all four fields. Equals, GetHashCode and the == and != operators all use the
 * same fields, so equal instances hash alike and can serve as keys in dictionaries and sets.
 */
using System.Runtime.Serialization;


namespace Shared.Client.Logic.Components.Gateway.Types
{
    [DataContract]
    public struct Gateway
    {
        [DataMember(Name = "id")]
        public readonly string Id;
        [DataMember(Name = "address")]
        public readonly string Address;
        [DataMember(Name = "protocol")]
        public readonly string Protocol;
        [DataMember(Name = "weight")]
        public readonly int Weight;

        public Gateway(string id, string address, string protocol, int weight)
        {
            Id = id;
            Address = address;
            Protocol = protocol;
            Weight = weight;
        }

        public override string ToString()
        {
            return $"Id: {Id}, Address: {Address}, Protocol: {Protocol}, Weight: {Weight}";
        }

        #region IEquatable
        /// <summary>
        /// The static string.Equals compares ordinally and counts two null strings as equal.
        /// </summary>
        private bool Equals(Gateway other)
        {
            return Weight == other.Weight && string.Equals(Protocol, other.Protocol) && string.Equals(Address, other.Address) && string.Equals(Id, other.Id);
        }

        public override bool Equals(object obj)
        {
            // A null or a boxed value of any other type returns false, since the type test fails
            // for both.
            if (!(obj is Gateway)) 
            {
                return false;
            }
            return Equals((Gateway)obj);
        }

        /// <summary>
        /// Fields are folded in with multiply-by-397 and xor, and a null field adds 0; unchecked
        /// lets overflow wrap instead of throwing in a checked build. Example: weight 1 with all
        /// strings null gives 1*397*397*397 = 62,570,773.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Weight;
                hashCode = (hashCode * 397) ^ (Protocol != null ? Protocol.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Address != null ? Address.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Id != null ? Id.GetHashCode() : 0);
                return hashCode;
            }
        }

        public static bool operator ==(Gateway left, Gateway right)
        {
            // Inside the struct the private Equals(Gateway) overload is chosen, so the comparison
            // does not box.
            return left.Equals(right);
        }

        public static bool operator !=(Gateway left, Gateway right)
        {
            return !left.Equals(right);
        }
        #endregion
    }
}
