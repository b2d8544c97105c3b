/*
 * Certificate login. The user picks a certificate by thumbprint, or a service response picks one
 * by the preferred configured name and submits it.
 */
using System.Collections.Generic;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class CertificateLoginAction : AuthenticationLoginAction
    {
        public List<SecureCertificate> Certificates { get; set; }
        
        public SecureCertificate SelectedCertificate { get; set; }

        public void SetCertificateThumbprint(string certificateThumbprint)
        {
            // Matches on Id. The result is null when nothing matches or when Certificates is null.
            SelectedCertificate = Certificates?.Find(cert => cert.Id == certificateThumbprint);
        }

        public override void ServiceResponse(IConfiguratorManager configurationManager)
        {
            // Matches on Name and submits even when nothing matched, leaving SelectedCertificate
            // null. It calls Submit directly, so Processing is not set.
            SelectedCertificate = Certificates?.Find(cert => cert.Name == configurationManager.PreferredAuthenticationCertificateName);
            Submit();
        }
    }
}
