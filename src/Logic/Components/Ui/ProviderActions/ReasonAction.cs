/*
 * User action that asks for a reason. It carries a claims suffix and the Reason text the user
 * enters.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class ReasonAction : UserAction
    {
        public string ClaimsSuffix { get; }

        public string Reason { get; set; }

        /// <summary>
        /// source is passed as the base's third argument, where the other actions pass the remedy
        /// DisplayName.
        /// </summary>
        public ReasonAction(string id, string claimsSuffix, string message, string source) : base(id, message, source)
        {
            ClaimsSuffix = claimsSuffix;
        }

        public override string ToString()
        {
            return $"ClaimsSuffix: {ClaimsSuffix}, Message: {Message}, Reason: {Reason}";
        }

        public override string Type => "reason";
    }
}
