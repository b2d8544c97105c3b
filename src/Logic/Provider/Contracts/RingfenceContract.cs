/*
 * Serializable rule with a name, action, protocol, direction, and lists of hosts and ports, each
 * mapped to a lowercase JSON key. It provides value equality, a matching hash and a readable
 * string form.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Provider.Contracts
{
    [DataContract]
    public class RingfenceContract
    {
        [DataMember(Name = "name")] 
        public string Name;
        
        [DataMember(Name = "action")]
        public string Action { get; set; }

        [DataMember(Name = "protocol")]
        public string Protocol { get; set; }

        [DataMember(Name = "direction")]
        public string Direction { get; set; }

        [DataMember(Name = "hosts")]
        public List<string> Hosts { get; set; }

        [DataMember(Name = "ports")]
        public List<string> Ports { get; set; }

        private bool Equals(RingfenceContract other)
        {
            // The strings compare by value. Hosts and Ports go through object.Equals, so List
            // values match only when both are null or are the same instance.
            return string.Equals(Name, other.Name) && string.Equals(Action, other.Action) &&
                   string.Equals(Protocol, other.Protocol) && string.Equals(Direction, other.Direction) && Equals(Hosts, other.Hosts) && Equals(Ports, other.Ports);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((RingfenceContract) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each null member contributes 0. The unchecked block lets the multiply by 397
                // wrap on overflow instead of throwing.
                int hashCode = (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Action != null ? Action.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Protocol != null ? Protocol.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Direction != null ? Direction.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Hosts != null ? Hosts.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Ports != null ? Ports.GetHashCode() : 0);

                return hashCode;
            }
        }

        public override string ToString()
        {
            // The lists print through List's ToString, which shows the type name and not the
            // items.
            return $"{nameof(Name)}: {Name}, {nameof(Action)}: {Action}, {nameof(Protocol)}: {Protocol}, " +
                   $"{nameof(Direction)}: {Direction}, {nameof(Hosts)}: {Hosts}, {nameof(Ports)}: {Ports}";
        }
    }
}
