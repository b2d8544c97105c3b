using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.UserAction.Types
{
    /// <summary>
    /// Which remedy a gateway asks for: its display name and the suffix of the claim it grants.
    /// </summary>
    [DataContract]
    public class RemedyProperties
    {
        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "claimSuffix")]
        public string ClaimSuffix { get; set; }

        public override string ToString()
        {
            return $"DisplayName: {DisplayName}, ClaimSuffix: {ClaimSuffix}";
        }
    }
}
