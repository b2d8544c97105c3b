/*
 * A named ringfence rule holding its actions. A rule built by its constructor starts with an empty
 * action list, not null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class RingfenceRuleContract
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "actions")]
        public List<RingfenceRuleActionContract> Actions { get; set; } = new List<RingfenceRuleActionContract>();
    }
}
