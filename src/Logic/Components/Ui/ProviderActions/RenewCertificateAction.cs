/*
 * Renew action for certificates with a fixed id. ActionCenter deletes its id mapping when it is
 * removed.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class RenewCertificateAction : RenewUserAction
    {
        private const string FixedId = "renew-certificate";

        public RenewCertificateAction(string name) : base(FixedId, name)
        {
        }

        public override string ToString()
        {
            return $"Name: {Name}";
        }

        public override string Type => "renewCertificate";
    }
}
